namespace VesselViewMobile.Core.Map.Models
{
    /// <summary>
    /// One place of a nearby search; names match the JSON keys.
    /// </summary>
    public class results
    {
        public geometry geometry { get; set; }
        public string name { get; set; }
        public string place_id { get; set; }
        public string vicinity { get; set; }
    }
}
