/*
 * Mirrors a Google Maps API response so Json.NET can bind it: a status string plus results, each
 * with address parts, a formatted address, geometry, a place id and types.
 */
using Newtonsoft.Json;

namespace VesselViewMobile.Core.Cloud.Models
{
    [JsonObject]
    public class GoogleMapsApiResponse
    {
        /// <summary>
        /// Property names keep the service's own lowercase and snake_case keys, so no JsonProperty
        /// attributes are needed.
        /// </summary>
        public GoogleMapsApiResult[] results { get; set; }
        public string status { get; set; }
    }

    public class GoogleMapsApiResult
    {
        public GoogleAddressComponent[] address_components { get; set; }
        public string formatted_address { get; set; }
        public GoogleGeometryComponent geometry { get; set; }
        public string place_id { get; set; }
        public string[] types { get; set; }
    }

    public class GoogleGeometryComponent
    {
        public GoogleLocation location { get; set; }
        public string location_type { get; set; }
    }

    public class GoogleLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class GoogleBoundsComponent
    {
        public GoogleLocation northeast { get; set; }
        public GoogleLocation southwest { get; set; }
    }
}
