/*
 * Keeps the map center, the device position and six cached lists of point-of-interest pins, and
 * broadcasts changes to them through MessagingCenter. Location messages move the center and
 * position: the first full fix sets them once, and every short-distance update moves them again.
 * Dealer pins come from the cloud service, and the other POI types come from a Google Places
 * nearby search. Fetched pins are merged into the type's list by ClearPoi, which announces the
 * removed pins. A per-type flag in _POISet lets RefreshPOI fetch a type once until a failure or
 * offline state clears it, and RefreshPOI then broadcasts the type's full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Plugin.Connectivity;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Map.Models;
using VesselViewMobile.Shared.Device;
using TK.CustomMap;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Core.Map.MapService))]

namespace VesselViewMobile.Core.Map
{
    public class MapService : IMapService
    {
        private Location.ILocationService _locservice;
        private Cloud.ICloudService _cloudService;
        /// <summary>
        /// Message names used with MessagingCenter; the sender type is IMapService, and the
        /// payloads are Position or PinCollectionUpdate.
        /// </summary>
        public const string MAP_CURRENT_POS_CHANGED = "CurrentPositionChanged";
        public const string MAP_PINS_UPDATED = "MapPinsUpdated";
        public const string MAP_TRIP_UPDATED = "MapTripUpdated";
        public const string MAP_CENTER_UPDATED = "MapCenterUpdated";

        private const string GOOGLE_API_KEY = "YOUR_GOOGLE_API_KEY";
        /// <summary>
        /// Read once, when the type is first used: the VVM_GOOGLE_API_URL environment variable
        /// overrides the default host, and both the nearby-search and details URLs start with this
        /// value.
        /// </summary>
        private static readonly string GOOGLE_API_URL = Environment.GetEnvironmentVariable("VVM_GOOGLE_API_URL") ?? "https://maps.googleapis.com";

        /// <summary>
        /// One list per POI type holds the pins currently kept for it; restaurants use _poiFood and
        /// bars use _poiBars. ClearPoi merges fetched pins into these lists and SendPOIMessage
        /// broadcasts them.
        /// </summary>
        private List<TKCustomMapPin> _poiDealers;
        private List<TKCustomMapPin> _poiMarinas;
        private List<TKCustomMapPin> _poiGas;
        private List<TKCustomMapPin> _poiBait;
        private List<TKCustomMapPin> _poiFood;
        private List<TKCustomMapPin> _poiBars;

        /// <summary>
        /// Set by the first GEOLOCATION_UPDATED message, so later messages of that kind no longer
        /// move the map center.
        /// </summary>
        private bool _MapCenterSet;

        /// <summary>
        /// True once a fetch for the type has started, so RefreshPOI does not fetch it again; going
        /// offline or an exception sets it back to false. Weather has no entry, so indexing this
        /// dictionary with it throws KeyNotFoundException.
        /// </summary>
        private Dictionary<POIType, bool> _POISet = new Dictionary<POIType, bool>
        {
            { POIType.bait, false },
            { POIType.bar, false },
            { POIType.dealer, false },
            { POIType.gas_station, false },
            { POIType.marina, false },
            { POIType.restaurant, false }
        };

        public Position MapCenter { get; set; }
        public Position CurrentPosition { get; set; }
        /// <summary>
        /// Resolves IDeviceInfo and runs the check on every read; the result is not cached.
        /// </summary>
        public bool IsGooglePlayServicesInstalled => DependencyService.Get<IDeviceInfo>().TestIfGooglePlayServicesIsInstalled();

        /// <summary>
        /// SetupServices must run before the last step, because that step reads from _locservice.
        /// </summary>
        public MapService()
        {
            SetupPOIs();
            SetupServices();

            SubscribeToMessages();

            // Set the current position to the last known location, in case we don't get a new reading.
            CurrentPosition = _locservice.GetPreviousSessionDeviceLocation();
        }

        private void SetupPOIs()
        {
            _poiDealers = new List<TKCustomMapPin>();
            _poiMarinas = new List<TKCustomMapPin>();
            _poiGas = new List<TKCustomMapPin>();
            _poiBait = new List<TKCustomMapPin>();
            _poiFood = new List<TKCustomMapPin>();
            _poiBars = new List<TKCustomMapPin>();
        }

        private void SetupServices()
        {
            // Resolution errors are caught and only their message is read, so the constructor goes
            // on with whichever services were assigned before the failure.
            try
            {
                _locservice = DependencyService.Get<Location.ILocationService>();
                _locservice.SetDistanceMonitors(10, 500, 2500, true);
                _cloudService = DependencyService.Get<Cloud.ICloudService>();
            }
            catch (Exception ex)
            {
                var x = ex.Message;
            }
        }

        /// <summary>
        /// Moves the center and the position to the latest speed reading from the location service
        /// and broadcasts both, the center first.
        /// </summary>
        private void GetCurrentLocation()
        {
            var geoLocation = _locservice.GetCurrentSpeedData();
            var p = new Position(geoLocation.Latitude, geoLocation.Longitude);
            MapCenter = p;
            CurrentPosition = p;
            MessagingCenter.Send<IMapService, Position>(this, MAP_CENTER_UPDATED, p);
            MessagingCenter.Send<IMapService, Position>(this, MAP_CURRENT_POS_CHANGED, p);
        }

        /// <summary>
        /// Subscribes this instance to three location messages sent by ILocationService, each
        /// carrying a GeoLocationPosition.
        /// </summary>
        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<Location.ILocationService, GeoLocationPosition>(this,
                LocationConstants.GEOLOCATION_UPDATED, async (sender, arg) => { await OnNewLocationData(arg); });

            MessagingCenter.Subscribe<Location.ILocationService, GeoLocationPosition>(this,
                LocationConstants.GEOLOCATION_SHORT_DISTANCE_UPDATED, (sender, payload) => { OnShortDistanceUpdate(payload); });

            MessagingCenter.Subscribe<Location.ILocationService, GeoLocationPosition>(this,
                LocationConstants.GEOLOCATION_MEDIUM_DISTANCE_UPDATED, (sender, payload) => { OnMediumDistanceUpdate(payload); });
        }

        /// <summary>
        /// Acts only on the first fix: it sets the center and the position together, broadcasts
        /// both and sets _MapCenterSet, so later fixes arriving here are ignored. It contains no
        /// await, so it completes synchronously.
        /// </summary>
        private async Task OnNewLocationData(GeoLocationPosition geop)
        {
            if (_MapCenterSet == false)
            {
                var p = new Position(geop.Latitude, geop.Longitude);
                MapCenter = p;
                CurrentPosition = p;
                MessagingCenter.Send<IMapService, Position>(this, MAP_CENTER_UPDATED, p);
                MessagingCenter.Send<IMapService, Position>(this, MAP_CURRENT_POS_CHANGED, p);
                _MapCenterSet = true;
            }
        }

        /// <summary>
        /// Unlike OnNewLocationData, this is not limited to the first fix, so every short-distance
        /// update recenters the map and moves the current position.
        /// </summary>
        private void OnShortDistanceUpdate(GeoLocationPosition geop)
        {
            var p = new Position(geop.Latitude, geop.Longitude);
            MapCenter = p;
            CurrentPosition = p;
            MessagingCenter.Send<IMapService, Position>(this, MAP_CENTER_UPDATED, p);
            MessagingCenter.Send<IMapService, Position>(this, MAP_CURRENT_POS_CHANGED, p);
        }

        private void OnMediumDistanceUpdate(GeoLocationPosition geop)
        { }

        /// <summary>
        /// Loads a POI type at most once while its flag stays true, then records location as the
        /// map center and broadcasts the type's full list with showPins. Because the fetch is
        /// awaited first, the broadcast carries the merged result. A later call with the flag
        /// already true skips the fetch and resends the cached list. As an async void method, it
        /// cannot be awaited by callers.
        /// </summary>
        public async void RefreshPOI(POIType type, Position location, bool showPins)
        {
            if (_POISet[type] == false)
            {
                // The flag is set before the await, so a call made while this fetch is pending
                // sees true and does not start another one.
                _POISet[type] = true;
                if (type == POIType.dealer)
                {
                    try
                    {
                        await GetDealerLocations(location);
                        // Offline the cloud returns no dealers without throwing; as in MakePoiCall
                        // the flag is cleared so a later call fetches them.
                        if (!CrossConnectivity.Current.IsConnected)
                            _POISet[type] = false;
                    }
                    catch (Exception ex)
                    {
                        // A cloud failure clears the flag, so the next RefreshPOI for dealers
                        // tries again.
                        SystemLog.Instance.Error($"Error getting dealer locations from cloud. Message: {ex.Message}");
                        _POISet[type] = false;
                    }
                }
                else
                {
                    // Other types go to Google Places; MakePoiCall sets or clears the flag itself.
                    var request = BuildPOIREquest(type, location);
                    await MakePoiCall(request, type, location, true);
                }

            }

            // The center is stored even when nothing was fetched, but no MAP_CENTER_UPDATED
            // message is sent here.
            MapCenter = location;
            SendPOIMessage(type, showPins);
        }

        /// <summary>
        /// Refetches dealers around location without checking or setting the dealer flag.
        /// Exceptions from the cloud call reach the caller, because GetDealerLocations only catches
        /// those raised while building pins. ClearPoi announces only the removed pins.
        /// </summary>
        public async Task MapPanDealer(Position location)
        {
            await GetDealerLocations(location);
        }

        /// <summary>
        /// Like the other MapPan methods, this fetches without checking _POISet and sends no
        /// full-list message. MakePoiCall still sets the type's flag to true, or to false when
        /// offline or on an exception.
        /// </summary>
        public async Task MapPanMarina(Position location)
        {
            var request = BuildPOIREquest(POIType.marina, location);
            await MakePoiCall(request, POIType.marina, location, false);
        }

        public async Task MapPanGas(Position location)
        {
            var request = BuildPOIREquest(POIType.gas_station, location);
            await MakePoiCall(request, POIType.gas_station, location, false);
        }

        public async Task MapPanBait(Position location)
        {
            var request = BuildPOIREquest(POIType.bait, location);
            await MakePoiCall(request, POIType.bait, location, false);
        }

        public async Task MapPanRestaurant(Position location)
        {
            var request = BuildPOIREquest(POIType.restaurant, location);
            await MakePoiCall(request, POIType.restaurant, location, false);
        }

        public async Task MapPanBar(Position location)
        {
            var request = BuildPOIREquest(POIType.bar, location);
            await MakePoiCall(request, POIType.bar, location, false);
        }

        // Builds the google places REST Uri.
        private string BuildPOIREquest(POIType poitype, Position location, string nextPageToken = null)
        {
            // With no page token, this builds a first-page search around location ranked by
            // distance. Gas stations are filtered with type and every other kind with keyword,
            // both using the enum name. Example for a marina at (42.5, -83.1): the base URL plus
            // /maps/api/place/nearbysearch/json?location=42.5,-83.1&rankby=distance&keyword=marina&sensor=false,
            // followed by the key text from ICloudService.
            var sb = new StringBuilder();
            // State
            sb.Append(GOOGLE_API_URL + "/maps/api/place/nearbysearch/json?");

            // Conditionals
            if (String.IsNullOrWhiteSpace(nextPageToken))
            {
                sb.Append("location=");
                // Invariant formatting keeps a dot as the decimal separator, so a device using a
                // comma locale still sends 42.5 rather than 42,5, which would break the
                // comma-separated coordinate pair.
                sb.Append(location.Latitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                sb.Append(",");
                sb.Append(location.Longitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                sb.Append("&rankby=distance");
                sb.Append(poitype == POIType.gas_station ? "&type=" : "&keyword=");
                sb.Append(poitype.ToString());
                sb.Append("&sensor=false");
            }
            else
            {
                // The page-token form sends only the token; location and type are left out.
                sb.Append("pagetoken=");
                sb.Append(nextPageToken);
            }

            // Always
            sb.Append(DependencyService.Get<Cloud.ICloudService>().GoogleApiKey);

            return sb.ToString();
        }

        /// <summary>
        /// Replaces every occurrence of the current key text with [key] before a URL is logged. A
        /// null or empty key returns the URL unchanged, which also keeps string.Replace from
        /// throwing on an empty search value. A null URL comes back as null.
        /// </summary>
        private static string RedactApiKey(string url)
        {
            var key = DependencyService.Get<Cloud.ICloudService>()?.GoogleApiKey;
            return string.IsNullOrEmpty(key) || url == null ? url : url.Replace(key, "[key]");
        }

        /// <summary>
        /// When offline it returns with no log and no change to pins, and clears the flag for the
        /// type. Any exception is logged and clears the flag for the type.
        /// </summary>
        private async Task MakePoiCall(string request, POIType poiType, Position location, bool allowAdditionalResults)
        {
            if (!CrossConnectivity.Current.IsConnected)
            { 
                _POISet[poiType] = false;
                return;
            }
            
            try
            {
                // The flag is marked before the request. It stays true for OK, REQUEST_DENIED and
                // any status not checked below; only the exception handlers reset it.
                _POISet[poiType] = true;
                // Flurl sends a GET to the URL and deserializes the JSON body into
                // GooglePlacesResponse.
                var resp = await request.GetJsonAsync<GooglePlacesResponse>();

                if (String.Equals(resp.status, "OK"))
                {
                    // Only an OK status replaces pins; a status not checked here, such as
                    // ZERO_RESULTS, leaves the type's pins unchanged.
                    CreatePOIPins(resp, poiType);
                }
                else if (String.Equals(resp.status, "INVALID_REQUEST"))
                {
                    //// There's a delay for this case. Use it to call ourselves again.
                    await System.Threading.Tasks.Task.Delay(300);
                    // Retries the identical URL recursively for as long as the status stays
                    // INVALID_REQUEST, passing allowAdditionalResults through unchanged.
                    await MakePoiCall(request, poiType, location, allowAdditionalResults);
                }
                else if (String.Equals(resp.status, "REQUEST_DENIED"))
                {
                    // This is only logged; the flag stays true, so RefreshPOI will not ask for
                    // this type again.
                    SystemLog.Instance.Error($"Google Places API failure: probably key restriction requirements not met - are you using a prod key in a debug build?");
                }
            }
            catch (JsonSerializationException ex)
            {
                // The handlers run from the most specific exception type down to Exception. Each
                // one logs the URL with the key redacted and clears the flag.
                SystemLog.Instance.Error($"Error serializing GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                _POISet[poiType] = false;
            }
            catch (FlurlHttpException ex)
            {
                SystemLog.Instance.Error($"Error getting GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                string message;
                try
                {
                    // Reads the error body and takes Message from it parsed as an ErrorResponse. A
                    // null body keeps ex.Message, and any failure while reading or parsing also
                    // falls back to ex.Message. A body that parses to no ErrorResponse yields a
                    // null message.
                    message = await ex.GetResponseStringAsync() != null
                        ? (JsonConvert.DeserializeObject(await ex.GetResponseStringAsync(), typeof(ErrorResponse)) as
                            ErrorResponse)?.Message
                        : ex.Message;
                }
                catch (Exception)
                {
                    message = ex.Message;
                }
                SystemLog.Instance.Error($"Error getting GooglePlacesResponse from GoogleAPI. Message: {message}");
                _POISet[poiType] = false;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                SystemLog.Instance.Error($"Error (other HTTP) getting GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                SystemLog.Instance.Error($"Error (other HTTP) getting GooglePlacesResponse from GoogleAPI. Message: {ex.Message}");
                _POISet[poiType] = false;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error (other) getting GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                SystemLog.Instance.Error($"Error (other) getting GooglePlacesResponse from GoogleAPI. Message: {ex.Message}");
                _POISet[poiType] = false;
            }
        }

        /// <summary>
        /// Builds one GoogleSourcedPin per result, centered on its coordinates with anchor (0.5,
        /// 0.5) and keeping the place id for PinGetDetails, then hands the list to ClearPoi. If any
        /// result throws, for example with a null geometry, the whole batch is logged and dropped,
        /// and the type's list stays as it was.
        /// </summary>
        private void CreatePOIPins(GooglePlacesResponse gpr, POIType poiType)
        {
            try
            {
                List<TKCustomMapPin> pins = new List<TKCustomMapPin>();
                foreach (var poi in gpr.results)
                {
                    var pin = new GoogleSourcedPin
                    {
                        Position =
                        new Position(poi.geometry.location.lat, poi.geometry.location.lng),
                        Anchor = new Point(0.5, 0.5),
                        Title = poi.name,
                        Location = poi.vicinity,
                        ShowCallout = true,
                        PlaceId = poi.place_id
                    };
                    switch (poiType)
                    {
                        case POIType.marina:
                            pin.Image = "marina.png";
                            break;
                        case POIType.gas_station:
                            pin.Image = "gas_station.png";
                            break;
                        case POIType.bait:
                            pin.Image = "fishing.png";
                            break;
                        case POIType.restaurant:
                            pin.Image = "restaurant.png";
                            break;
                        case POIType.bar:
                            pin.Image = "bar.png";
                            break;
                        case POIType.dealer:
                            // Dealer and weather pins get no image here.
                            break;
                        case POIType.weather:
                            break;
                    }

                    pins.Add(pin);
                }
                ClearPoi(poiType, pins);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error adding POI pin to map. Type: {poiType.ToString()}. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Asks the cloud service for dealers near location and merges them in as DealerPins. The
        /// cloud call sits outside the try, so RefreshPOI catches its exceptions but MapPanDealer
        /// passes them on.
        /// </summary>
        private async Task GetDealerLocations(Position location)
        {
            var dealers = await _cloudService.GetDealers(location.Latitude, location.Longitude);
            var pins = new List<TKCustomMapPin>();
            try
            {
                foreach (var dealer in dealers)
                {
                    // A dealer is skipped when its latitude or its longitude is exactly 0, so (0,
                    // 12.3) is dropped as well as (0, 0).
                    if (dealer.GeoJson.Latitude != 0d && dealer.GeoJson.Longitude != 0d)
                    {
                        // Location joins the address and city with a comma and a space; an empty
                        // or whitespace Url becomes null.
                        var pin = new DealerPin(dealer.Id)
                        {
                            Position = new Position(dealer.GeoJson.Latitude, dealer.GeoJson.Longitude),
                            Title = dealer.Name,
                            Location = dealer.Address + ", " + dealer.City,
                            ShowCallout = true,
                            Anchor = new Point(0.5, 0.5),
                            Image = "locator_closed_White.png",
                            Phone = dealer.Phone,
                            Address = dealer.Address,
                            City = dealer.City,
                            State = dealer.State,
                            Postal = dealer.Postal,
                            Country = dealer.Country,
                            Url = string.IsNullOrWhiteSpace(dealer.Url) ? null : dealer.Url
                        };
                        pins.Add(pin);
                    }
                }

                ClearPoi(POIType.dealer, pins);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error adding POI pin to map. Type: {POIType.dealer.ToString()}. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// Empties all six lists without sending any message.
        /// </summary>
        private void ClearPOIs()
        {
            _poiDealers.Clear();
            _poiMarinas.Clear();
            _poiGas.Clear();
            _poiBait.Clear();
            _poiFood.Clear();
            _poiBars.Clear();
        }

        /// <summary>
        /// Merges newList into the type's list in place. Pins missing from newList are collected,
        /// new pins not already held are appended, then the collected pins are removed. Example:
        /// held {A, B} and new {B, C} give deletions {A}, C is appended, and the result is {B, C}.
        /// Matching uses List.Contains and therefore the pins' Equals.
        /// </summary>
        private void ClearPoi(POIType type, List<TKCustomMapPin> newList)
        {
            var itemsToBeDeleted = new List<TKCustomMapPin>();


            switch (type)
            {
                case POIType.dealer:
                    itemsToBeDeleted.AddRange(_poiDealers.Where(poiDealer => !newList.Contains(poiDealer)));
                    _poiDealers.AddRange(newList.Where(poi => !_poiDealers.Contains(poi)));
                    foreach (var item in itemsToBeDeleted)
                    {
                        _poiDealers.Remove(item);
                    }
                    break;
                case POIType.marina:
                    itemsToBeDeleted.AddRange(_poiMarinas.Where(poiMarina => !newList.Contains(poiMarina)));
                    _poiMarinas.AddRange(newList.Where(poi => !_poiMarinas.Contains(poi)));
                    foreach (var item in itemsToBeDeleted)
                    {
                        _poiMarinas.Remove(item);
                    }
                    break;
                case POIType.gas_station:
                    itemsToBeDeleted.AddRange(_poiGas.Where(poiGas => !newList.Contains(poiGas)));
                    _poiGas.AddRange(newList.Where(poi => !_poiGas.Contains(poi)));
                    foreach (var item in itemsToBeDeleted)
                    {
                        _poiGas.Remove(item);
                    }
                    break;
                case POIType.bait:
                    itemsToBeDeleted.AddRange(_poiBait.Where(poiBait => !newList.Contains(poiBait)));
                    _poiBait.AddRange(newList.Where(poi => !_poiBait.Contains(poi)));
                    foreach (var item in itemsToBeDeleted)
                    {
                        _poiBait.Remove(item);
                    }
                    break;
                case POIType.restaurant:
                    itemsToBeDeleted.AddRange(_poiFood.Where(poiFood => !newList.Contains(poiFood)));
                    _poiFood.AddRange(newList.Where(poi => !_poiFood.Contains(poi)));
                    foreach (var item in itemsToBeDeleted)
                    {
                        _poiFood.Remove(item);
                    }
                    break;
                case POIType.bar:
                    itemsToBeDeleted.AddRange(_poiBars.Where(poiBar => !newList.Contains(poiBar)));
                    _poiBars.AddRange(newList.Where(poi => !_poiBars.Contains(poi)));
                    foreach (var item in itemsToBeDeleted)
                    {
                        _poiBars.Remove(item);
                    }
                    break;
            }
            // Only the removed pins are broadcast, with showPins false; additions are not
            // announced here. A type without a case, such as weather, sends an empty removal list.
            MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(itemsToBeDeleted, type, false));
        }

        /// <summary>
        /// Broadcasts the type's whole current list under MAP_PINS_UPDATED, tagged with the type
        /// and showPins; weather sends nothing.
        /// </summary>
        private void SendPOIMessage(POIType type, bool showPins)
        {
            switch (type)
            {
                case POIType.dealer:
                    if (_poiDealers != null)
                    {
                        MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(_poiDealers, POIType.dealer, showPins));
                    }
                    break;
                case POIType.marina:
                    if (_poiMarinas != null)
                    {
                        MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(_poiMarinas, POIType.marina, showPins));
                    }
                    break;
                case POIType.gas_station:
                    if (_poiGas != null)
                    {
                        MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(_poiGas, POIType.gas_station, showPins));
                    }
                    break;
                case POIType.bait:
                    if (_poiBait != null)
                    {
                        MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(_poiBait, POIType.bait, showPins));
                    }
                    break;
                case POIType.restaurant:
                    if (_poiFood != null)
                    {
                        MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(_poiFood, POIType.restaurant, showPins));
                    }
                    break;
                case POIType.bar:
                    if (_poiBars != null)
                    {
                        MessagingCenter.Send<IMapService, PinCollectionUpdate>(this, MAP_PINS_UPDATED, new PinCollectionUpdate(_poiBars, POIType.bar, showPins));
                    }
                    break;
                case POIType.weather:
                    break;
            }
        }

        /// <summary>
        /// Fills in phone and website on a Google-sourced pin from Place Details, requesting only
        /// those two fields. A pin whose phone is already set is skipped, so a place with no phone
        /// number is queried again on every call. Non-OK statuses leave the pin as it was.
        /// Exceptions are logged rather than thrown, and connectivity is not checked first.
        /// </summary>
        public async Task PinGetDetails(GoogleSourcedPin pin)
        {
            if (!string.IsNullOrEmpty(pin.Phone))
            {
                return;
            }

            var sb = new StringBuilder();
            // State
            sb.Append(GOOGLE_API_URL + "/maps/api/place/details/json?");
            sb.Append("placeid=");
            sb.Append(pin.PlaceId);
            sb.Append(DependencyService.Get<Cloud.ICloudService>().GoogleApiKey);
            sb.Append("&fields=website,international_phone_number");

            var request = sb.ToString();
            try
            {
                var resp = await request.GetJsonAsync<GoogleDetailsResponse>();
                if (String.Equals(resp.status, "OK"))
                {
                    pin.Phone = resp.result.international_phone_number;
                    pin.Url = resp.result.website;
                }
            }
            catch (JsonSerializationException ex)
            {
                SystemLog.Instance.Error($"Error serializing GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
            }
            catch (FlurlHttpException ex)
            {
                SystemLog.Instance.Error($"Error getting GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                string message;
                try
                {
                    message = await ex.GetResponseStringAsync() != null
                        ? (JsonConvert.DeserializeObject(await ex.GetResponseStringAsync(), typeof(ErrorResponse)) as
                            ErrorResponse)?.Message
                        : ex.Message;
                }
                catch (Exception)
                {
                    message = ex.Message;
                }
                SystemLog.Instance.Error($"Error getting GooglePlacesResponse from GoogleAPI. Message: {message}");
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                SystemLog.Instance.Error($"Error (other HTTP) getting GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                SystemLog.Instance.Error($"Error (other HTTP) getting GooglePlacesResponse from GoogleAPI. Message: {ex.Message}");
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"Error (other) getting GooglePlacesResponse from GoogleAPI. URL: {RedactApiKey(request)}");
                SystemLog.Instance.Error($"Error (other) getting GooglePlacesResponse from GoogleAPI. Message: {ex.Message}");
            }
        }
    }
}
