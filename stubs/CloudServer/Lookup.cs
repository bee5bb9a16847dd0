// Stands in for the dealer locator, fault decoder, update check, maps web services and weather service: answers computed from data.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudServer
{
    public class DataFile
    {
        /// <summary>Keys the maps and weather services accept ("" = a request without a key).</summary>
        public List<string> ApiKeys { get; set; } = new List<string>();
        public string PushAppSecret { get; set; }
        public AppRelease AppVersion { get; set; } = new AppRelease();
        public List<DealerEntry> Dealers { get; set; } = new List<DealerEntry>();
        public List<PlaceEntry> Places { get; set; } = new List<PlaceEntry>();
        public List<AddressEntry> Addresses { get; set; } = new List<AddressEntry>();
        public List<WeatherEntry> Weather { get; set; } = new List<WeatherEntry>();
        public List<FaultEntry> UniversalFaults { get; set; } = new List<FaultEntry>();
        public List<FaultEntry> LegacyFaults { get; set; } = new List<FaultEntry>();
    }

    public class AppRelease
    {
        public int Build { get; set; }
        public int MinimumBuild { get; set; }
        public bool Mandatory { get; set; }
    }

    public class DealerEntry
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
        public double Lat { get; set; }
        public double Lon { get; set; }
        public bool Special { get; set; }
        public List<string> Services { get; set; }
        public List<string> Sales { get; set; }
        public List<string> SpokenLanguages { get; set; }
        public List<string> BoatBrands { get; set; }
        public List<string> Amenities { get; set; }
    }

    public class PlaceEntry
    {
        public string PlaceId { get; set; }
        public string Name { get; set; }
        public string Vicinity { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public List<string> Types { get; set; } = new List<string>();
        public string Phone { get; set; }
        public string Website { get; set; }
    }

    public class AddressEntry
    {
        public string Address { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public List<string> Types { get; set; } = new List<string>();
        /// <summary>State or province, and the two-letter country code (reverse geocoding reads them).</summary>
        public string AdminArea { get; set; }
        public string CountryCode { get; set; }
    }

    public class WeatherEntry
    {
        public string Area { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double UtcOffset { get; set; }
        public double TempC { get; set; }
        public int PressureMb { get; set; }
        public string WeatherCode { get; set; }
        public string Description { get; set; }
        public int WindDirDegree { get; set; }
        public double WindSpeedKmph { get; set; }
    }

    public class FaultEntry
    {
        public int FaultId { get; set; }
        public int FailureTypeId { get; set; }
        /// <summary>Legacy only: software versions starting with this text; empty = any.</summary>
        public string Software { get; set; }
        public int FaultTypeId { get; set; }
        public int ActionId { get; set; }
        public int ShortDescriptionId { get; set; }
        public int LongDescriptionId { get; set; }
        /// <summary>Texts by language ("en", "fr", or "fr-ca" for a country).</summary>
        public Dictionary<string, FaultText> Texts { get; set; } = new Dictionary<string, FaultText>();
    }

    public class FaultText
    {
        public string FaultType { get; set; }
        public string FailureType { get; set; }
        public string Action { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
    }

    public class Lookup
    {
        const double EarthMiles = 3958.8;
        const double KmPerMile = 1.609344;
        const int PlacesPage = 20;
        const double PlacesMaxMeters = 50000;
        const double AddressMaxMiles = 100;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        DataFile _data;

        public Lookup(DataFile data)
        {
            _data = data;
        }

        public static double Miles(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 2 * EarthMiles * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public static bool TryLatLon(string text, out double lat, out double lon)
        {
            lat = lon = 0;
            var parts = (text ?? "").Split(',');
            return parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, Inv, out lat) && double.TryParse(parts[1], NumberStyles.Float, Inv, out lon)
                && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180;
        }

        /// <summary>
        /// An empty key list accepts any key or none at all; the Google services answer
        /// REQUEST_DENIED without a valid key.
        /// </summary>
        public bool KeyAccepted(string key)
        {
            return _data.ApiKeys.Count == 0 || _data.ApiKeys.Contains(key ?? "");
        }

        public bool PushSecretAccepted(string secret)
        {
            return string.IsNullOrEmpty(_data.PushAppSecret) || _data.PushAppSecret == secret;
        }

        // Dealer locator ---------------------------------------------------------------------

        static JsonObject DealerJson(DealerEntry d, double? miles, bool details)
        {
            var o = new JsonObject
            {
                ["Id"] = d.Id, ["Name"] = d.Name, ["Address"] = d.Address, ["City"] = d.City, ["State"] = d.State,
                ["Postal"] = d.Postal, ["Country"] = d.Country, ["Phone"] = d.Phone, ["Url"] = d.Url,
                ["GeoJson"] = new JsonObject { ["Type"] = "Point", ["Coordinates"] = new JsonArray(d.Lon, d.Lat) },
                ["Miles"] = miles == null ? null : Math.Round(miles.Value, 2),
                ["Kilometers"] = miles == null ? null : Math.Round(miles.Value * KmPerMile, 2)
            };
            if (details)
            {
                foreach (var (name, list) in new[] { ("Services", d.Services), ("Sales", d.Sales), ("SpokenLanguages", d.SpokenLanguages), ("BoatBrands", d.BoatBrands), ("Amenities", d.Amenities) })
                {
                    o[name] = new JsonArray((list ?? new List<string>()).Select(s => (JsonNode)s).ToArray());
                }
            }
            return o;
        }

        /// <summary>
        /// Dealers within radius (miles) of the point, nearest first, paged by offset and limit.
        /// </summary>
        public JsonArray Dealers(double lat, double lon, double radius, int offset, int limit)
        {
            return new JsonArray(_data.Dealers
                .Select(d => (dealer: d, miles: Miles(lat, lon, d.Lat, d.Lon)))
                .Where(x => x.miles <= radius)
                .OrderBy(x => x.miles)
                .Skip(offset).Take(limit)
                .Select(x => (JsonNode)DealerJson(x.dealer, x.miles, false)).ToArray());
        }

        public JsonArray SpecialDealers()
        {
            return new JsonArray(_data.Dealers.Where(d => d.Special).Select(d => (JsonNode)DealerJson(d, null, false)).ToArray());
        }

        public JsonObject Dealer(string id)
        {
            var dealer = _data.Dealers.FirstOrDefault(d => d.Id == id) ?? _data.Dealers.FirstOrDefault(d => d.Id == id.Replace('+', ' '));
            return dealer == null ? null : DealerJson(dealer, null, true);
        }

        // Update check -------------------------------------------------------------------------

        /// <summary>
        /// A new release of the app: later update checks answer from it.
        /// </summary>
        public void Publish(AppRelease release)
        {
            _data.AppVersion = release;
        }

        public object Update(int build)
        {
            var newest = _data.AppVersion;
            var available = build < newest.Build;
            return new { IsUpdateAvailable = available, IsMandatory = available && (newest.Mandatory || build < newest.MinimumBuild) };
        }

        // Fault decoder -------------------------------------------------------------------------

        /// <summary>
        /// Universal faults are found by fault id and failure type, legacy ones by fault id and the
        /// longest matching software prefix. Texts fall back from language-country to language to
        /// English. Unknown faults answer Code 2000.
        /// </summary>
        public object DecodeFault(bool universal, int faultId, int failureTypeId, string software, string language, string country)
        {
            var entry = universal
                ? _data.UniversalFaults.FirstOrDefault(f => f.FaultId == faultId && f.FailureTypeId == failureTypeId)
                : _data.LegacyFaults.Where(f => f.FaultId == faultId && (string.IsNullOrEmpty(f.Software) || (software ?? "").StartsWith(f.Software, StringComparison.OrdinalIgnoreCase)))
                    .OrderByDescending(f => f.Software?.Length ?? 0).FirstOrDefault();
            if (entry == null) { return new { Code = 2000 }; }
            var lang = (language ?? "").ToLowerInvariant();
            var text = new[] { lang + "-" + (country ?? "").ToLowerInvariant(), lang, "en" }
                .Select(k => entry.Texts.TryGetValue(k, out var t) ? t : null).FirstOrDefault(t => t != null) ?? entry.Texts.Values.FirstOrDefault() ?? new FaultText();
            return new
            {
                Code = 200, entry.FaultTypeId, text.FaultType, FailureTypeId = entry.FailureTypeId, text.FailureType,
                entry.ActionId, text.Action, entry.ShortDescriptionId, text.ShortDescription, entry.LongDescriptionId, text.LongDescription
            };
        }

        // Maps web services ---------------------------------------------------------------------

        static string[] Words(string text)
        {
            return new string((text ?? "").ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
                .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        static JsonObject Location(double lat, double lng)
        {
            return new JsonObject { ["lat"] = lat, ["lng"] = lng };
        }

        static JsonArray Components(string adminArea, string countryCode)
        {
            var list = new JsonArray();
            if (!string.IsNullOrEmpty(adminArea))
            {
                list.Add(new JsonObject { ["long_name"] = adminArea, ["short_name"] = adminArea, ["types"] = new JsonArray("administrative_area_level_1", "political") });
            }
            if (!string.IsNullOrEmpty(countryCode))
            {
                list.Add(new JsonObject { ["long_name"] = countryCode, ["short_name"] = countryCode, ["types"] = new JsonArray("country", "political") });
            }
            return list;
        }

        /// <summary>
        /// Forward (address): every word of the query must occur in the stored address (or place
        /// name and vicinity); the most specific matches (fewest words) come first. Reverse (latlng):
        /// the stored addresses within 100 miles of the point, nearest first.
        /// </summary>
        public object Geocode(string address, string latlng)
        {
            // Matching is by whole words rather than by the Geocoding API's address parsing, every
            // result has location_type APPROXIMATE, and address_components hold at most a level-1
            // area and a country.
            var addresses = _data.Addresses.Select(a => (text: a.Address, a.Lat, a.Lng, a.Types, id: "addr:" + a.Address, a.AdminArea, a.CountryCode));
            IEnumerable<(string text, double Lat, double Lng, List<string> Types, string id, string AdminArea, string CountryCode)> found;
            if (latlng != null)
            {
                if (!TryLatLon(latlng, out var lat, out var lng)) { return new { status = "INVALID_REQUEST", results = new JsonArray() }; }
                found = addresses.Select(c => (c, miles: Miles(lat, lng, c.Lat, c.Lng))).Where(x => x.miles <= AddressMaxMiles).OrderBy(x => x.miles).Select(x => x.c);
            }
            else
            {
                var words = Words(address);
                if (words.Length == 0) { return new { status = "INVALID_REQUEST", results = new JsonArray() }; }
                found = addresses.Concat(_data.Places.Select(p => (text: p.Name + ", " + p.Vicinity, p.Lat, p.Lng, p.Types, id: p.PlaceId, AdminArea: (string)null, CountryCode: (string)null)))
                    .Select(c => (c, words: Words(c.text))).Where(x => words.All(w => x.words.Contains(w))).OrderBy(x => x.words.Length).Select(x => x.c);
            }
            var results = found.Select(c => (JsonNode)new JsonObject
            {
                ["formatted_address"] = c.text,
                ["geometry"] = new JsonObject { ["location"] = Location(c.Lat, c.Lng), ["location_type"] = "APPROXIMATE" },
                ["place_id"] = c.id,
                ["types"] = new JsonArray(c.Types.Select(t => (JsonNode)t).ToArray()),
                ["address_components"] = Components(c.AdminArea, c.CountryCode)
            }).ToArray();
            return new { status = results.Length == 0 ? "ZERO_RESULTS" : "OK", results = new JsonArray(results) };
        }

        /// <summary>
        /// Places of the type (or matching the keyword) within 50 km, nearest first, 20 a page; the
        /// next page token carries the query and the offset.
        /// </summary>
        public object Nearby(string location, string type, string keyword, string pageToken)
        {
            // The page token is just the query and offset in base64url, usable at once and with no
            // cap on results, whereas the Places API's token only becomes valid after a short
            // delay and paging stops at 60 results.
            var offset = 0;
            if (!string.IsNullOrEmpty(pageToken))
            {
                try
                {
                    var parts = Encoding.UTF8.GetString(Convert.FromBase64String(pageToken.Replace('-', '+').Replace('_', '/'))).Split('|');
                    (location, type, keyword, offset) = (parts[0], parts[1], parts[2], int.Parse(parts[3], Inv));
                }
                catch (Exception) { return new { status = "INVALID_REQUEST", results = new JsonArray() }; }
            }
            if (!TryLatLon(location, out var lat, out var lon)) { return new { status = "INVALID_REQUEST", results = new JsonArray() }; }
            var found = _data.Places
                .Where(p => string.IsNullOrEmpty(type) || p.Types.Contains(type, StringComparer.OrdinalIgnoreCase))
                .Where(p => string.IsNullOrEmpty(keyword) || Words(p.Name + " " + p.Vicinity + " " + string.Join(" ", p.Types)).Any(w => w.Contains(keyword.ToLowerInvariant())))
                .Select(p => (place: p, meters: Miles(lat, lon, p.Lat, p.Lng) * KmPerMile * 1000))
                .Where(x => x.meters <= PlacesMaxMeters)
                .OrderBy(x => x.meters).ToList();
            var page = found.Skip(offset).Take(PlacesPage).Select(x => (JsonNode)new JsonObject
            {
                ["geometry"] = new JsonObject { ["location"] = Location(x.place.Lat, x.place.Lng) },
                ["name"] = x.place.Name,
                ["vicinity"] = x.place.Vicinity,
                ["place_id"] = x.place.PlaceId,
                ["types"] = new JsonArray(x.place.Types.Select(t => (JsonNode)t).ToArray())
            }).ToArray();
            var next = offset + PlacesPage < found.Count
                ? Convert.ToBase64String(Encoding.UTF8.GetBytes($"{location}|{type}|{keyword}|{offset + PlacesPage}")).Replace('+', '-').Replace('/', '_')
                : null;
            return new { status = page.Length == 0 ? "ZERO_RESULTS" : "OK", next_page_token = next, results = new JsonArray(page) };
        }

        /// <summary>
        /// The place's details, cut to the requested fields (all when none are named).
        /// </summary>
        public object Details(string placeId, string fields)
        {
            if (string.IsNullOrEmpty(placeId)) { return new { status = "INVALID_REQUEST" }; }
            var p = _data.Places.FirstOrDefault(x => x.PlaceId == placeId);
            if (p == null) { return new { status = "NOT_FOUND" }; }
            var result = new JsonObject
            {
                ["place_id"] = p.PlaceId, ["name"] = p.Name, ["vicinity"] = p.Vicinity,
                ["geometry"] = new JsonObject { ["location"] = Location(p.Lat, p.Lng) },
                ["types"] = new JsonArray(p.Types.Select(t => (JsonNode)t).ToArray()),
                ["international_phone_number"] = p.Phone, ["website"] = p.Website
            };
            var wanted = (fields ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split('/')[0].Trim()).ToList();
            if (wanted.Count > 0)
            {
                foreach (var name in result.Select(kv => kv.Key).Where(k => !wanted.Contains(k)).ToList()) { result.Remove(name); }
            }
            return new { status = "OK", result };
        }

        // Weather --------------------------------------------------------------------------------

        static readonly string[] Compass = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };

        /// <summary>
        /// Sunrise and sunset (UTC) for the date, from the solar declination and the equation of
        /// time; null when the sun does not cross the horizon that day (up all day when upAllDay).
        /// </summary>
        public static (DateTime? rise, DateTime? set, bool upAllDay) Sun(double lat, double lon, DateTime dateUtc)
        {
            var g = 2 * Math.PI / 365 * (dateUtc.DayOfYear - 1);
            var eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
            var decl = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g) + 0.000907 * Math.Sin(2 * g)
                - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
            var phi = lat * Math.PI / 180;
            var cosH = Math.Cos(90.833 * Math.PI / 180) / (Math.Cos(phi) * Math.Cos(decl)) - Math.Tan(phi) * Math.Tan(decl);
            if (cosH > 1 || cosH < -1) { return (null, null, cosH < -1); }
            var h = Math.Acos(cosH) * 180 / Math.PI;
            return (dateUtc.AddMinutes(720 - 4 * (lon + h) - eqTime), dateUtc.AddMinutes(720 - 4 * (lon - h) - eqTime), false);
        }

        /// <summary>
        /// The current condition of the nearest stored observation, with °F, mph and the 16-point
        /// direction derived, and sunrise, sunset and day/night computed for the asked position in
        /// the observation's local time.
        /// </summary>
        public object Weather(double lat, double lon, DateTime nowUtc)
        {
            // The observation is the nearest stored one at any distance and never changes; only
            // the clock-based fields follow nowUtc, unlike a live weather service.
            var obs = _data.Weather.OrderBy(w => Miles(lat, lon, w.Lat, w.Lon)).FirstOrDefault();
            if (obs == null) { return null; }
            var offset = TimeSpan.FromHours(obs.UtcOffset);
            var localNow = nowUtc + offset;
            var (rise, set, upAllDay) = Sun(lat, lon, DateTime.SpecifyKind(localNow.Date, DateTimeKind.Utc));
            var isDay = rise != null ? rise <= nowUtc && nowUtc <= set : upAllDay;
            string Local(DateTime? utc, string none) => utc == null ? none : (utc.Value + offset).ToString("hh:mm tt", Inv);
            var current = new JsonObject
            {
                ["observation_time"] = nowUtc.ToString("hh:mm tt", Inv),
                ["localObsDateTime"] = localNow.ToString("yyyy-MM-dd hh:mm tt", Inv),
                ["temp_C"] = Math.Round(obs.TempC).ToString(Inv),
                ["temp_F"] = Math.Round(obs.TempC * 9 / 5 + 32).ToString(Inv),
                ["weatherCode"] = obs.WeatherCode,
                ["weatherDesc"] = new JsonArray(new JsonObject { ["value"] = obs.Description }),
                ["windspeedMiles"] = ((int)Math.Round(obs.WindSpeedKmph / KmPerMile)).ToString(Inv),
                ["windspeedKmph"] = ((int)Math.Round(obs.WindSpeedKmph)).ToString(Inv),
                ["winddirDegree"] = obs.WindDirDegree.ToString(Inv),
                ["winddir16Point"] = Compass[(int)Math.Round(((obs.WindDirDegree % 360) + 360) % 360 / 22.5) % 16],
                ["pressure"] = obs.PressureMb.ToString(Inv),
                ["isdaytime"] = isDay ? "yes" : "no"
            };
            return new
            {
                data = new
                {
                    request = new[] { new { type = "LatLon", query = $"Lat {lat.ToString("0.00", Inv)} and Lon {lon.ToString("0.00", Inv)}" } },
                    nearest_area = new[] { new { areaName = new[] { new { value = obs.Area } } } },
                    current_condition = new[] { current },
                    weather = new[]
                    {
                        new
                        {
                            date = localNow.ToString("yyyy-MM-dd", Inv),
                            astronomy = new[] { new { sunrise = Local(rise, "No sunrise"), sunset = Local(set, "No sunset") } }
                        }
                    }
                }
            };
        }
    }
}
