namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// A dealer as the dealer locator returns it. The distances are only set on searches by
    /// position.
    /// </summary>
    public class Dealer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Postal { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Url { get; set; }
        public GeoJsonPosition GeoJson { get; set; }
        public double? Miles { get; set; }
        public double? Kilometers { get; set; }
    }
}
