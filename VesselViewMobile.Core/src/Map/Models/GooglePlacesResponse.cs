/*
 * Plain settable data classes: a reply with a status, a next-page token and a results array, and a
 * geometry holding a location of lat and lng doubles.
 */
namespace VesselViewMobile.Core.Map.Models
{
    public class GooglePlacesResponse
    {
        public string status { get; set; }
        public string next_page_token { get; set; }
        public results[] results { get; set; }
    }

    public class geometry
    {
        public location location { get; set; }
    }

    public class location
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
