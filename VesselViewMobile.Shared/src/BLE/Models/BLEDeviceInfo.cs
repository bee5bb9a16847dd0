namespace VesselViewMobile.Shared.BLE.Models
{
    /// <summary>
    /// A module seen in a scan or connected: its advertised name, address and signal strength.
    /// </summary>
    public class BLEDeviceInfo
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int RSSI { get; set; }

        public BLEDeviceInfo(string name, string address, int rssi)
        {
            Name = name;
            Address = address;
            RSSI = rssi;
        }
    }
}
