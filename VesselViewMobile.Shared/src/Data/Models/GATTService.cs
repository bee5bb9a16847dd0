namespace VesselViewMobile.Shared.Data.Models
{
    /// <summary>
    /// One service of the GATT profile. The order of Characteristics counts: callers pick
    /// characteristics by index.
    /// </summary>
    public class GATTService
    {
        public string Name { get; set; }
        public string Uuid { get; set; }
        public GATTServiceCharacteristic[] Characteristics { get; set; }
    }
}
