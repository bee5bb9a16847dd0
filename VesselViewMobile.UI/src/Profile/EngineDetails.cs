namespace VesselViewMobile.UI.Features.Profile
{
    /// <summary>
    /// One engine's registration and warranty data, a row of the engine tabs on the read-only
    /// profile page. Warranty dates are ticks, as the engine record stores them.
    /// </summary>
    public class EngineDetails
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string Description { get; set; }
        public string HorsePower { get; set; }
        public string Displacement { get; set; }
        public string NumberOfCylinders { get; set; }
        public string GearRatio { get; set; }
        public string Year { get; set; }
        public long? WarrantyStartDate { get; set; }
        public long? WarrantyEndDate { get; set; }
        public long? ExtendedEndDate { get; set; }
        public string ExtendedLevel { get; set; }
        public string RegistrationCountry { get; set; }
    }
}
