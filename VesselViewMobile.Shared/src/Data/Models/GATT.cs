namespace VesselViewMobile.Shared.Data.Models
{
    /// <summary>
    /// The module's GATT profile: the services it offers, each found by its Name.
    /// </summary>
    public class GATT
    {
        public GATTService[] Service { get; set; }
    }
}
