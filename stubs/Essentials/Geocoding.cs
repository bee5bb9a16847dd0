// Stand-in for Xamarin.Essentials' Geocoding and Placemark: reverse geocoding through the Google geocoding service the phone's geocoder uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Placemark
    {
        public string AdminArea { get; set; }

        public string CountryCode { get; set; }
    }

    public static class Geocoding
    {
        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Asks the geocoding service at VVM_GOOGLE_API_URL (the local stand-in of the app's
        /// servers) for the address at a point. With no service set, nothing is found, as on a
        /// phone without a geocoder.
        /// </summary>
        public static async Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var server = Environment.GetEnvironmentVariable("VVM_GOOGLE_API_URL");
            if (string.IsNullOrEmpty(server))
                return Enumerable.Empty<Placemark>();
            var latlng = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            var url = $"{server.TrimEnd('/')}/maps/api/geocode/json?latlng={latlng}";
            using (var json = JsonDocument.Parse(await Http.GetStringAsync(url)))
            {
                var placemarks = new List<Placemark>();
                if (!json.RootElement.TryGetProperty("results", out var results))
                    return placemarks;
                foreach (var result in results.EnumerateArray())
                {
                    var placemark = new Placemark();
                    foreach (var component in result.GetProperty("address_components").EnumerateArray())
                    {
                        var types = component.GetProperty("types").EnumerateArray().Select(t => t.GetString()).ToList();
                        if (types.Contains("administrative_area_level_1"))
                            placemark.AdminArea = component.GetProperty("long_name").GetString();
                        if (types.Contains("country"))
                            placemark.CountryCode = component.GetProperty("short_name").GetString();
                    }
                    placemarks.Add(placemark);
                }
                return placemarks;
            }
        }
    }
}
