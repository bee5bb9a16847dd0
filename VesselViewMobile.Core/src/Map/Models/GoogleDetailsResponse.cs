namespace VesselViewMobile.Core.Map.Models
{
    /// <summary>
    /// Answer of a place details request for a pin's phone number and web site.
    /// </summary>
    public class GoogleDetailsResponse
    {
        public string status { get; set; }
        public GoogleDetailsResult result { get; set; }
    }

    public class GoogleDetailsResult
    {
        public string international_phone_number { get; set; }
        public string website { get; set; }
    }
}
