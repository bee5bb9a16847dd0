namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// One part of a geocoded address; names match the JSON keys.
    /// </summary>
    public class GoogleAddressComponent
    {
        public string long_name { get; set; }
        public string short_name { get; set; }
        public string[] types { get; set; }
    }
}
