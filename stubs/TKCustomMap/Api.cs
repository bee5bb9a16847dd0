// Stand-in for TK.CustomMap.Api, .Api.Google and .Api.OSM: place search results and their details, read from the Google Places details service.
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace TK.CustomMap.Api
{
    public interface IPlaceResult
    {
    }

    public class TKPlaceDetails
    {
        public Position Coordinate { get; set; }
    }

    public class TKNativeAndroidPlaceResult : IPlaceResult
    {
        public string PlaceId { get; set; }
    }

    public class TKNativeiOSPlaceResult : IPlaceResult
    {
        public TKPlaceDetails Details { get; set; }
    }

    /// <summary>
    /// The phone's own places service; on this machine it asks the same details service as GmsPlace.
    /// </summary>
    public class TKNativePlacesApi
    {
        public static TKNativePlacesApi Instance { get; } = new TKNativePlacesApi();

        public async Task<TKPlaceDetails> GetDetails(string placeId)
        {
            return new TKPlaceDetails { Coordinate = await PlaceDetailsService.GetLocation(placeId) };
        }
    }

    /// <summary>
    /// Google's place details service, at the address VVM_GOOGLE_API_URL gives (the local stand-in
    /// of the app's servers); with no address set there is no service to ask.
    /// </summary>
    static class PlaceDetailsService
    {
        static readonly HttpClient Http = new HttpClient();

        public static async Task<Position> GetLocation(string placeId)
        {
            var server = Environment.GetEnvironmentVariable("VVM_GOOGLE_API_URL");
            if (string.IsNullOrEmpty(server))
                throw new InvalidOperationException("No places service: VVM_GOOGLE_API_URL is not set.");
            var url = $"{server.TrimEnd('/')}/maps/api/place/details/json?placeid={Uri.EscapeDataString(placeId)}&fields=geometry";
            using (var json = JsonDocument.Parse(await Http.GetStringAsync(url)))
            {
                var status = json.RootElement.GetProperty("status").GetString();
                if (status != "OK")
                    throw new InvalidOperationException($"Place details for {placeId}: {status}");
                var location = json.RootElement.GetProperty("result").GetProperty("geometry").GetProperty("location");
                return new Position(location.GetProperty("lat").GetDouble(), location.GetProperty("lng").GetDouble());
            }
        }
    }
}

namespace TK.CustomMap.Api.Google
{
    public class GmsPlacePrediction : IPlaceResult
    {
        public string PlaceId { get; set; }
    }

    public class GmsLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class GmsGeometry
    {
        public GmsLocation Location { get; set; }
    }

    public class GmsDetailsResultItem
    {
        public GmsGeometry Geometry { get; set; }
    }

    public class GmsDetailsResult
    {
        public GmsDetailsResultItem Item { get; set; }
    }

    public class GmsPlace
    {
        public static GmsPlace Instance { get; } = new GmsPlace();

        public async Task<GmsDetailsResult> GetDetails(string placeId)
        {
            var position = await PlaceDetailsService.GetLocation(placeId);
            var location = new GmsLocation { Latitude = position.Latitude, Longitude = position.Longitude };
            // Only the location is filled in here, while the library's details result also carries
            // other fields of the place, such as its name and address, and in this stub those are
            // never set.
            return new GmsDetailsResult { Item = new GmsDetailsResultItem { Geometry = new GmsGeometry { Location = location } } };
        }
    }
}

namespace TK.CustomMap.Api.OSM
{
    public class OsmNominatimResult : IPlaceResult
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
