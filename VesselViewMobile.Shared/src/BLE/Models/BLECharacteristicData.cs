namespace VesselViewMobile.Shared.BLE.Models
{
    /// <summary>
    /// Raw bytes of a characteristic as they came from the module, with the status text of a
    /// write ("Success" when it went through).
    /// </summary>
    public class BLECharacteristicData
    {
        public string UUID { get; set; }
        public byte[] Data { get; set; }
        public string Status { get; set; }
    }
}
