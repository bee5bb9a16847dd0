/*
 * Backs the map screen: it keeps the pins, shapes, region and weather bar that the map view binds
 * to, and turns taps, drags and searches into changes to them. Updates mostly arrive through
 * MessagingCenter, from the map, location, weather and navigation services, after the constructor
 * subscribes and looks up the map service. Point-of-interest categories are toggled through a
 * shared hidden-flag array, and that array gates both the background searches in MapCenterChanged
 * and the pin batches accepted by OnPinsUpdated. Pan-triggered searches are deferred while another
 * main view is showing, and RefreshMap replays them once the map is visible again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RealmDAL.Models.Dealer;
using Rg.Plugins.Popup.Services;
using TK.CustomMap;
using TK.CustomMap.Api;
using TK.CustomMap.Api.Google;
using TK.CustomMap.Api.OSM;
using TK.CustomMap.Overlays;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Map;
using VesselViewMobile.Core.Map.Models;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Core.Weather;
using VesselViewMobile.Core.Weather.Models;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Extensions;
using VesselViewMobile.UI.Features.Weather;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using INavigation = VesselViewMobile.UI.Navigation.INavigation;

namespace VesselViewMobile.UI.Features.Map
{
    public class MapMainViewModel : BaseViewModel, ICarouselViewModel
    {
        /// <summary>
        /// Map service resolved in StartServices; MapCenter, the POI refreshes and RefreshMap all
        /// depend on it being set.
        /// </summary>
        private IMapService _map;

        /// <summary>
        /// While true, OnCenterUpdated recentres the region on service updates; a map drag clears
        /// it and showing the map view sets it again.
        /// </summary>
        private bool _lockOnPosition;
        /// <summary>
        /// Stays false until the map view first appears; until then the MapRegion setter ignores
        /// every write and OnCenterUpdated does nothing.
        /// </summary>
        private bool _mapReady;
        /// <summary>
        /// True only while the map is the visible main view; MapCenterChanged defers its searches
        /// when this is false.
        /// </summary>
        private bool _mapOnTop;

        /// <summary>
        /// Set when a pan arrived while the map was hidden, so RefreshMap reruns the searches once
        /// and clears it.
        /// </summary>
        private bool _pinsShouldUpdate;

        private ContentView _current;

        /// <summary>
        /// _currentLoc and _prevLocPin track the latest location pin so it can be replaced; green
        /// pins are never removed by this code.
        /// </summary>
        private TKCustomMapPin _currentLoc;
        private TKCustomMapPin _prevLocPin;
        /// <summary>
        /// Becomes true after the first location pin is built, so only that first pin is green and
        /// later ones are red.
        /// </summary>
        private bool _startPinSet;

        private TKTileUrlOptions _tileUrlOptions;

        private MapSpan _mapRegion;
        private Position _maPosition;

        private TKCustomMapPin _selectedPin;
        private ObservableCollection<TKCustomMapPin> _pins;
        private ObservableCollection<TKCircle> _circles;
        private ObservableCollection<TKPolyline> _lines;
        private ObservableCollection<TKPolygon> _polygons;

        /// <summary>
        /// Handlers return a Task, but IsDetailVisible invokes the event without awaiting it.
        /// </summary>
        public delegate Task DetailPanelStateChange();
        /// <summary>
        /// Hides the base View with the MapMainView created at the end of the constructor.
        /// </summary>
        public new ContentView View
        {
            get { return _current; }
            set { _current = value; }
        }

        public bool IsScrollLocked { get; set; }
        public void CleanUp()
        {
        }

        public TKTileUrlOptions TilesUrlOptions
        {
            get { return _tileUrlOptions; }
            set
            {
                if (_tileUrlOptions != value)
                {
                    _tileUrlOptions = value;
                    OnPropertyChanged(nameof(TilesUrlOptions));
                }
            }
        }

        public MapSpan MapRegion
        {
            get { return _mapRegion; }
            set
            {
                // Writes are dropped, not queued, until _mapReady is set, and an equal span raises
                // no notification.
                if (_mapRegion != value && _mapReady)
                {
                    _mapRegion = value;
                    OnPropertyChanged(nameof(MapRegion));
                }
            }
        }

        /// <summary>
        /// Falls back to the map service's centre while MapRegion is still null, for example before
        /// the view has appeared.
        /// </summary>
        public Position MapCenter => (MapRegion is null) ? _map.MapCenter : MapRegion.Center;

        public Position MapPosition
        {
            get { return _maPosition; }
            set
            {
                if (_maPosition != value)
                {
                    _maPosition = value;
                    OnPropertyChanged(nameof(MapPosition));
                }
            }
        }

        public TKCustomMapPin SelectedPin
        {
            get { return _selectedPin; }
            set
            {
                if (_selectedPin != value)
                {
                    _selectedPin = value;
                    // Clearing the selection also hides the detail panel; selecting a pin does not
                    // show it, PinSelectedCommand does.
                    if (value is null)
                    {
                        this.IsDetailVisible = false;
                    }
                    OnPropertyChanged(nameof(SelectedPin));
                }
            }
        }

        public ObservableCollection<TKCustomMapPin> Pins
        {
            get { return _pins; }
            set
            {
                if (_pins != value)
                {
                    _pins = value;
                    OnPropertyChanged(nameof(Pins));
                }

            }
        }

        public ObservableCollection<TKCircle> Circles
        {
            get { return _circles; }
            set
            {
                if (_circles != value)
                {
                    _circles = value;
                    OnPropertyChanged(nameof(Circles));
                }

            }
        }

        public ObservableCollection<TKPolyline> Lines
        {
            get { return _lines; }
            set
            {
                if (_lines != value)
                {
                    _lines = value;
                    OnPropertyChanged(nameof(Lines));
                }

            }
        }

        public ObservableCollection<TKPolygon> Polygons
        {
            get { return _polygons; }
            set
            {
                if (_polygons != value)
                {
                    _polygons = value;
                    OnPropertyChanged(nameof(Polygons));
                }

            }
        }

        private WeatherInfoBar _weather = new WeatherInfoBar();

        /// <summary>
        /// Replaced as a whole object by the update handlers, so the binding is notified through
        /// this setter.
        /// </summary>
        public WeatherInfoBar Weather
        {
            get { return _weather; }
            set
            {
                _weather = value;
                OnPropertyChanged(nameof(Weather));
            }
        }


        public bool LockOnPosition
        {
            get => _lockOnPosition;
            set
            {
                _lockOnPosition = value;
                OnPropertyChanged(nameof(LockOnPosition));
            }
        }

        public bool IsDetailVisible
        {
            get => _isDetailVisible;
            // Raises the property change and the detail-panel event on every set, even when the
            // value is unchanged.
            set
            {
                _isDetailVisible = value;
                OnPropertyChanged(nameof(IsDetailVisible));
                DetailPanelStateChanged?.Invoke();
            }
        }
        public event DetailPanelStateChange DetailPanelStateChanged;

        public bool IsGooglePlayServicesInstalled => _map.IsGooglePlayServicesInstalled;

        public Command<Position> MapLongPressCommand => new Command<Position>(async (position) =>
        {
        });

        /// <summary>
        /// A map tap always clears the selection first, then checks whether the tap fell inside any
        /// circle.
        /// </summary>
        public Command<Position> MapClickedCommand => new Command<Position>((positon) =>
        {
            SelectedPin = null;

            if (_circles == null)
            {
                return;
            }
            // Distance from each circle centre, scaled by 1000, is compared against that circle's
            // Radius; the first circle within range wins.
            var tappedCircle = _circles.Select(c => new { c = c, distanceInMeters = c.Center.DistanceTo(positon, false) * 1000d })
                .Where(b => b.distanceInMeters <= b.c.Radius)
                .Select(b => b.c).FirstOrDefault();

            if (tappedCircle != null)
                Application.Current.MainPage.DisplayAlert("Circle tap", "Circle was tapped", "OK");
        });

        /// <summary>
        /// Recentres on the chosen search result while keeping the current radius, so MapRegion
        /// must already be set when this runs.
        /// </summary>
        public Command<IPlaceResult> PlaceSelectedCommand => new Command<IPlaceResult>(async p =>
        {
            if (p is GmsPlacePrediction emp)
            {
                var details = await GmsPlace.Instance.GetDetails(emp.PlaceId);
                MapRegion = MapSpan.FromCenterAndRadius(
                    new Position(details.Item.Geometry.Location.Latitude, details.Item.Geometry.Location.Longitude), MapRegion.Radius);
            }
            else if (p is OsmNominatimResult nm)
            {
                MapRegion =
                    MapSpan.FromCenterAndRadius(new Position(nm.Latitude, nm.Longitude), MapRegion.Radius);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android and iOS any result not matched above is cast to the platform's native
                // place type; Android needs an extra details lookup for the coordinate, iOS
                // carries it on the result.
                var r = (TKNativeAndroidPlaceResult)p;
                var details = await TKNativePlacesApi.Instance.GetDetails(r.PlaceId);
                MapRegion = MapSpan.FromCenterAndRadius(details.Coordinate, MapRegion.Radius);
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                var r = (TKNativeiOSPlaceResult)p;
                MapRegion = MapSpan.FromCenterAndRadius(r.Details.Coordinate, MapRegion.Radius);
            }
        });

        public Command<TKCustomMapPin> PinSelectedCommand => new Command<TKCustomMapPin>(async (pin) =>
        {
            // Works from SelectedPin, not the command argument, and only PoiPinWithPhone pins open
            // the detail panel.
            if (!(this.SelectedPin is PoiPinWithPhone))
                return;

            this.IsDetailVisible = true;

            //do extra api call
            if (this.SelectedPin is GoogleSourcedPin)
                await _map.PinGetDetails(this.SelectedPin as GoogleSourcedPin);


        });

        public Command<TKCustomMapPin> DragEndCommand => new Command<TKCustomMapPin>((pin) =>
        {
            // Only route pins react: a source pin moves the route's start, any other route pin
            // moves its destination.
            var r = pin as RoutePin;
            if (r != null)
            {
                if (r.IsSource)
                    r.Route.Source = pin.Position;
                else
                    r.Route.Destination = pin.Position;

            }
        });

        public Command<TKCustomMapPin> CalloutClickedCommand => new Command<TKCustomMapPin>(async (pin) =>
        {
        });

        public Command ClearMapCommand => new Command(() =>
        {
            _pins.Clear();
            // Circles may be null, so only that clear is guarded; Pins is created in
            // GetInitalMapData.
            _circles?.Clear();
        });

        public Command<TKRoute> RouteCalculationFinishedCommand => new Command<TKRoute>(r =>
        {
            // Fits the view to the finished route's bounds, again subject to the _mapReady gate in
            // the setter.
            MapRegion = r.Bounds;
        });


        private ICommand _menuTapCommand;
        public ICommand MenuTapCommand
        {
            get => _menuTapCommand;
            set
            {
                _menuTapCommand = value;
                OnPropertyChanged(nameof(MenuTapCommand));
            }
        }

        /// <summary>
        /// Each case flips one category's hidden flag, asks the map service to show or hide it
        /// around MapCenter, and logs a metric only when the category is turned on. Restaurant is
        /// reported with the type "Food". Example: Marina starts hidden (true); one tap sets it to
        /// false, calls RefreshPOI with show = true and tracks the event; a second tap hides it and
        /// logs nothing.
        /// </summary>
        public void OnMenuTap(POIType type)
        {
            switch (type)
            {
                case POIType.Dealer:
                    _POIhidden[(int)POIType.Dealer] = !_POIhidden[(int)POIType.Dealer];
                    _map.RefreshPOI(type, MapCenter, !_POIhidden[(int)POIType.Dealer]);
                    if (!_POIhidden[(int)POIType.Dealer])
                        MetricsManager.TrackEvent(eEventCategory.MapPage, "POI Tapped", new Dictionary<string, string> { { "Type", "Dealer" } });
                    break;
                case POIType.Marina:
                    _POIhidden[(int)POIType.Marina] = !_POIhidden[(int)POIType.Marina];
                    _map.RefreshPOI(type, MapCenter, !_POIhidden[(int)POIType.Marina]);
                    if (!_POIhidden[(int)POIType.Marina])
                        MetricsManager.TrackEvent(eEventCategory.MapPage, "POI Tapped", new Dictionary<string, string> { { "Type", "Marina" } });
                    break;
                case POIType.Fuel:
                    _POIhidden[(int)POIType.Fuel] = !_POIhidden[(int)POIType.Fuel];
                    _map.RefreshPOI(type, MapCenter, !_POIhidden[(int)POIType.Fuel]);
                    if (!_POIhidden[(int)POIType.Fuel])
                        MetricsManager.TrackEvent(eEventCategory.MapPage, "POI Tapped", new Dictionary<string, string> { { "Type", "Fuel" } });
                    break;
                case POIType.Bait:
                    _POIhidden[(int)POIType.Bait] = !_POIhidden[(int)POIType.Bait];
                    _map.RefreshPOI(type, MapCenter, !_POIhidden[(int)POIType.Bait]);
                    if (!_POIhidden[(int)POIType.Bait])
                        MetricsManager.TrackEvent(eEventCategory.MapPage, "POI Tapped", new Dictionary<string, string> { { "Type", "Bait" } });
                    break;
                case POIType.Restaurant:
                    _POIhidden[(int)POIType.Restaurant] = !_POIhidden[(int)POIType.Restaurant];
                    _map.RefreshPOI(type, MapCenter, !_POIhidden[(int)POIType.Restaurant]);
                    if (!_POIhidden[(int)POIType.Restaurant])
                        MetricsManager.TrackEvent(eEventCategory.MapPage, "POI Tapped", new Dictionary<string, string> { { "Type", "Food" } });
                    break;
                case POIType.Bar:
                    _POIhidden[(int)POIType.Bar] = !_POIhidden[(int)POIType.Bar];
                    _map.RefreshPOI(type, MapCenter, !_POIhidden[(int)POIType.Bar]);
                    if (!_POIhidden[(int)POIType.Bar])
                        MetricsManager.TrackEvent(eEventCategory.MapPage, "POI Tapped", new Dictionary<string, string> { { "Type", "Bar" } });
                    break;
            }
        }


        /// <summary>
        /// When the map is not on top, only the deferral flag is set and RefreshMap handles the pan
        /// later. Otherwise six background tasks are started 100 ms apart, so the method returns
        /// after the five delays, about 500 ms, without awaiting the searches themselves. Each task
        /// searches only if its category is visible, then refreshes that category's pins around the
        /// current MapCenter, which may differ from location by then.
        /// </summary>
        public async Task MapCenterChanged(Position location)
        {
            if (!_mapOnTop)
            {
                _pinsShouldUpdate = true;
                return;
            }

            Task.Run(async () =>
            {

                if (!_POIhidden[(int)POIType.Dealer])
                {
                    await this._map.MapPanDealer(location);
                    _map.RefreshPOI(POIType.Dealer, MapCenter, !_POIhidden[(int)POIType.Dealer]);
                }
                //stagger the searches a bit
            });
            await Task.Delay(100);
            Task.Run(async () =>
            {

                if (!_POIhidden[(int)POIType.Marina])
                {
                    await this._map.MapPanMarina(location);
                    _map.RefreshPOI(POIType.Marina, MapCenter, !_POIhidden[(int)POIType.Marina]);
                }
            });
            await Task.Delay(100);
            Task.Run(async () =>
            {
                if (!_POIhidden[(int)POIType.Fuel])
                {
                    await this._map.MapPanGas(location);
                    _map.RefreshPOI(POIType.Fuel, MapCenter, !_POIhidden[(int)POIType.Fuel]);
                }
            });
            await Task.Delay(100);
            Task.Run(async () =>
            {
                if (!_POIhidden[(int)POIType.Bait])
                {
                    await this._map.MapPanBait(location);
                    _map.RefreshPOI(POIType.Bait, MapCenter, !_POIhidden[(int)POIType.Bait]);
                }
            });
            await Task.Delay(100);
            Task.Run(async () =>
            {
                if (!_POIhidden[(int)POIType.Restaurant])
                {
                    await this._map.MapPanRestaurant(location);
                    _map.RefreshPOI(POIType.Restaurant, MapCenter, !_POIhidden[(int)POIType.Restaurant]);
                }
            });
            await Task.Delay(100);
            Task.Run(async () =>
            {
                if (!_POIhidden[(int)POIType.Bar])
                {
                    await this._map.MapPanBar(location);
                    _map.RefreshPOI(POIType.Bar, MapCenter, !_POIhidden[(int)POIType.Bar]);
                }
            });


        }

        /// <summary>
        /// Commands are created once here and exposed through notifying properties, unlike the
        /// expression-bodied commands above, which build a new Command on each read.
        /// </summary>
        void SetCommands()
        {
            MenuTapCommand = new Command<Core.Map.POIType>(OnMenuTap);
            WeatherTapCommand = new Command(OnWeatherTap);
        }

        private ICommand _weatherTapCommand = null;
        public ICommand WeatherTapCommand
        {
            get { return _weatherTapCommand; }
            set
            {
                _weatherTapCommand = value;
                OnPropertyChanged(nameof(WeatherTapCommand));
            }
        }
        private bool _isDetailVisible;

        /// <summary>
        /// The tap lock stops repeated taps from pushing several pages; the page is constructed off
        /// the UI thread and pushed afterwards.
        /// </summary>
        private async void OnWeatherTap()
        {
            if (this.AcquireTapLock())
            {
                var wView = await Task.Run(() => new WeatherDetailPage(new WeatherDetailViewModel()));
                await Application.Current.MainPage.Navigation.PushAsync(wView);
                this.ReleaseTapLock();
            }
        }

        #region Constructor Functions

        /// <summary>
        /// π/180, the multiplier from degrees to radians.
        /// </summary>
        private const double DEGREES_IN_RADIANS = 0.017453292519943295; //to avoid multiple calculations during haversine method
        /// <summary>
        /// Radius in miles, so CalculateHaverSineDistance returns miles.
        /// </summary>
        private const double EQUATORIAL_EARTH_RADIUS_MI = 3963.19;

        /// <summary>
        /// One flag per category, indexed by (int)POIType in this order; every category starts
        /// hidden, so no POI search runs until the user enables one.
        /// </summary>
        private bool[] _POIhidden = new bool[]
        {
            true, //dealer
            true, //marina
            true, //fuel
            true, //bait
            true, //restaurant
            true, //bar
        };
        /// <summary>
        /// Order matters: StartServices must set _map before anything reads it, and the view is
        /// built last so it binds to a fully initialised model.
        /// </summary>
        public MapMainViewModel()
        {
            MetricsManager.TrackEvent(eEventCategory.PageViewed, "Map Page", null);
            SetCommands();
            SubscribeToMessages();
            StartServices();
            GetInitalMapData();
            _mapReady = false;
            IsScrollLocked = true;
            LockOnPosition = true;
            IsDetailVisible = false;

            _current = new MapMainView(this);
        }

        private void StartServices()
        {
            _map = DependencyService.Get<IMapService>();

        }

        /// <summary>
        /// Every handler is keyed to this instance, and the map-drag message is subscribed with a
        /// different sender type on Android and iOS, which UnsubscribeFromMessages mirrors.
        /// </summary>
        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<INavigation, MainViews>(this, MainNavigationPageViewModel.MAIN_NAVIGATION_CHANGED, (sender, payload) =>
            {
                OnViewAppearing(payload);
            });
            MessagingCenter.Subscribe<IMapService, PinCollectionUpdate>(this, "MapPinsUpdated", (sender, payload) =>
            {
                OnPinsUpdated(payload);
            });
            MessagingCenter.Subscribe<IMapService, Position>(this, "MapCenterUpdated", (sender, payload) =>
            {
                OnCenterUpdated(payload);
            });
            MessagingCenter.Subscribe<IMapService, Position>(this, "CurrentPositionChanged", (sender, payload) =>
            {
                CurrentPositionChanged(payload);
            });
            MessagingCenter.Subscribe<IWeatherService, WeatherInfoFull>(this, "WeatherUpdate", (sender, arg) =>
            {
                this.OnWeatherUpdate(arg);
            });
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) =>
            {
                this.OnLocationUpdate(arg);
            });
            MessagingCenter.Subscribe<UserSettings, string>(this, "LanguageUpdated", (sender, arg) =>
            {
                // A language change removes the subscriptions listed in UnsubscribeFromMessages,
                // so this instance stops receiving those updates afterwards.
                this.UnsubscribeFromMessages();
            });

            MessagingCenter.Subscribe<RealmPreferredDealer, string>(this, "PreferredDealerUpdated", (sender, payload) =>
            {
                OnPreferredDealerUpdated(payload);
            });

            MessagingCenter.Subscribe<DealerPin, GenericDataAccess.Dealer.IPreferredDealer>(this, "PreferredDealerPopupTrigger", (sender, arg) =>
            {
                GeneratePreferredDealerPopup(sender, arg);
            });

            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Subscribe<TKCustomMap>(this, "MapDrag", (sender) =>
                {
                    this.OnMapTouchDown();
                });
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Subscribe<View>(this, "MapDrag", (sender) =>
                {
                    this.OnMapTouchDown();
                });
            }
        }

        private void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<INavigation, MainViews>(this, MainNavigationPageViewModel.MAIN_NAVIGATION_CHANGED);
            MessagingCenter.Unsubscribe<IMapService, PinCollectionUpdate>(this, "MapPinsUpdated");
            MessagingCenter.Unsubscribe<IMapService, Position>(this, "MapCenterUpdated");
            MessagingCenter.Unsubscribe<IMapService, Position>(this, "CurrentPositionChanged");
            MessagingCenter.Unsubscribe<IWeatherService, WeatherInfoFull>(this, "WeatherUpdate");
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            MessagingCenter.Unsubscribe<UserSettings, string>(this, "LanguageUpdated");
            MessagingCenter.Unsubscribe<RealmPreferredDealer, string>(this, "PreferredDealerUpdated");
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Unsubscribe<TKCustomMap>(this, "MapDrag");
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Unsubscribe<View>(this, "MapDrag");
            }
        }
        #endregion

        #region Subscribed Message Event Handlers

        /// <summary>
        /// Showing the map marks it ready and on top and relocks on position before refreshing; any
        /// other view only clears the on-top flag.
        /// </summary>
        private void OnViewAppearing(MainViews view)
        {
            if (view == MainViews.Map)
            {
                _mapOnTop = true;
                this.LockOnPosition = true;
                _mapReady = true;
                this.RefreshMap();
            }
            else
            {
                _mapOnTop = false;
            }
        }



        /// <summary>
        /// Show batches for a hidden category are dropped; hide batches are always applied. Pins
        /// are matched by Id, so a show adds only pins not already present and a hide removes only
        /// those present, which makes repeated batches harmless. The changes run on the main thread
        /// because Pins is bound to the view, and any exception is logged, not rethrown.
        /// </summary>
        private void OnPinsUpdated(Core.Map.Models.PinCollectionUpdate pinUpdate)
        {
            //if we're set to hide POIs, don't bother to do anything
            if (pinUpdate.ShowPins)
            {
                if (_POIhidden[(int)pinUpdate.Type])
                    return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    foreach (var p in pinUpdate.Pins)
                    {
                        var existing = Pins.FirstOrDefault(x => x.Id == p.Id);
                        if (pinUpdate.ShowPins && existing == null)
                        {
                            Pins.Add(p);
                        }
                        else if (pinUpdate.ShowPins == false && existing != null)
                        {
                            Pins.Remove(existing);
                        }
                    }
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error($"MapMainViewModel.OnPinsUpdated msg: {e.Message}");
                }
            });

        }

        /// <summary>
        /// Stops after the first dealer pin whose DealerId matches; other pins are not checked.
        /// </summary>
        private void OnPreferredDealerUpdated(string dealerId)
        {
            foreach (var p in Pins)
            {
                if (p is DealerPin && ((DealerPin)p).DealerId.Equals(dealerId))
                {
                    ((DealerPin)p).RefreshPreferredDealerStatus();
                    return;
                }
            }
        }

        private async void GeneratePreferredDealerPopup(DealerPin sender, GenericDataAccess.Dealer.IPreferredDealer arg)
        {
            // Only the Yes button has an action, granting contact permission; No just closes the
            // popup.
            var page = new ModalAlertPage(" ", string.Format(Globalization.Resx.AppResources.AllowDealerToContactYou, arg.Name),
                Globalization.Resx.AppResources.Yes, () => { arg.SetContactPermission(true); },
                Globalization.Resx.AppResources.No, null);
            await PopupNavigation.Instance.PushAsync(page);
        }

        /// <summary>
        /// Ignored after the user drags the map or before the view is ready; otherwise keeps the
        /// current radius, or 2 miles when there is no region yet.
        /// </summary>
        private void OnCenterUpdated(Position p)
        {
            if (!this.LockOnPosition)
            {
                return;
            }
            if (_mapReady)
            {
                MapRegion = MapSpan.FromCenterAndRadius(p, MapRegion?.Radius ?? Distance.FromMiles(2d));
            }
        }


        /// <summary>
        /// Keeps at most the green start pin plus the newest red pin. Example: the first call adds
        /// a green pin; the second keeps it and adds red R1; the third removes R1 and adds R2. The
        /// two removal checks here usually target the same pin, and the second Remove then finds
        /// nothing.
        /// </summary>
        private void CurrentPositionChanged(Position p)
        {
            if (_currentLoc != null && _currentLoc.DefaultPinColor != Color.Green)
                if (Pins.Contains(_currentLoc))
                    Pins.Remove(_currentLoc);

            var newpin = BuildCurrentPOSPIn(p);

            if (_prevLocPin != null)
            {
                if (_prevLocPin.DefaultPinColor != Color.Green)
                {
                    Pins.Remove(_prevLocPin);
                }
            }

            _prevLocPin = newpin;


            _currentLoc = newpin;

            Pins.Add(newpin);
        }

        /// <summary>
        /// Titled with the current local time; the first pin built, here or in RefreshMap, is the
        /// green start marker.
        /// </summary>
        private TKCustomMapPin BuildCurrentPOSPIn(Position p)
        {
            var pin = new TKCustomMapPin { Position = p, Title = DateTime.Now.ToString() };
            if (_startPinSet)
            {
                pin.DefaultPinColor = Color.Red;


            }
            else
            {
                pin.DefaultPinColor = Color.Green;
                _startPinSet = true;
            }
            return pin;
        }
        #endregion

        #region CustomMap Methods

        /// <summary>
        /// MapRegion is assigned here before _mapReady is set, so the setter keeps it null and
        /// MapCenter uses the map service until the view appears.
        /// </summary>
        private void GetInitalMapData()
        {
            Pins = new ObservableCollection<TKCustomMapPin>();
            var loc = DependencyService.Get<ILocationService>();
            var p = loc.GetPreviousSessionDeviceLocation();
            MapRegion = MapSpan.FromCenterAndRadius(p, Distance.FromMiles(2d));
        }



        /// <summary>
        /// Recentres on the service's current position, swaps the red location pin as
        /// CurrentPositionChanged does but without updating _currentLoc, then runs any searches
        /// that were deferred while the map was hidden.
        /// </summary>
        public async void RefreshMap()
        {
            Position p = _map.CurrentPosition;
            MapRegion = MapSpan.FromCenterAndRadius(p, MapRegion?.Radius ?? Distance.FromMiles(2d));
            var pin = BuildCurrentPOSPIn(p);
            if (_prevLocPin != null)
            {
                if (_prevLocPin.DefaultPinColor != Color.Green)
                {
                    Pins.Remove(_prevLocPin);
                }
            }
            _prevLocPin = pin;
            Pins.Add(pin);
            if (_pinsShouldUpdate)
            {
                _pinsShouldUpdate = false;
                await MapCenterChanged(_map.CurrentPosition);
            }
        }

        #endregion

        #region Data Update Methods


        /// <summary>
        /// Copies the other weather fields into a new object so only the heading changes. The "#"
        /// format rounds to a whole number, so 87.6 becomes "88° " with the heading text appended,
        /// and a heading of exactly 0 shows as an empty number.
        /// </summary>
        private void OnLocationUpdate(GeoLocationPosition locdata)
        {
            if (locdata == null)
            {
                return;
            }
            this.Weather = new WeatherInfoBar()
            {
                WeatherIcon = this.Weather.WeatherIcon,
                CurrentTemp = this.Weather.CurrentTemp,
                WindDirCompass = this.Weather.WindDirCompass,
                WindSpeed = this.Weather.WindSpeed,
                SpeedUnitText = this.Weather.SpeedUnitText,
                TemperatureUnitText = this.Weather.TemperatureUnitText,
                OptionalHeading = locdata.Heading.ToString("#") + "° " + locdata.HeadingText,
            };

        }

        private void OnWeatherUpdate(WeatherInfoFull weather)
        {
            if (weather == null)
            {
                return;
            }
            // Keeps the last heading when new weather arrives, since the weather data does not
            // carry it.
            var newWeather = weather.GetWeatherInfoBar();
            if (this.Weather?.OptionalHeading != null)
            {
                newWeather.OptionalHeading = this.Weather.OptionalHeading;
            }
            this.Weather = newWeather;
        }

        /// <summary>
        /// Any map drag stops automatic recentring until the map view is shown again.
        /// </summary>
        private void OnMapTouchDown()
        {
            this.LockOnPosition = false;
        }

        /// <summary>
        /// Great-circle distance in miles by the haversine formula. Example: (10, 20) to (10, 21)
        /// gives dlon = 0.017453 rad, a ≈ cos²(10°)·sin²(0.0087266) ≈ 0.0000739, c ≈ 0.017188, so
        /// about 68.1 miles.
        /// </summary>
        public double CalculateHaverSineDistance(Position startLocation, Position newloc)
        {

            double lat1, lat2, lon1, lon2, dlat_rad, dlon_rad, latrad1, latrad2, a, c;

            lat1 = startLocation.Latitude;
            lat2 = newloc.Latitude;
            lon1 = startLocation.Longitude;
            lon2 = newloc.Longitude;

            // Returns 0 whenever the start latitude or the end longitude is exactly 0, even if the
            // points differ.
            if ((lat1 == 0) || (lon2 == 0)) return 0;

            dlon_rad = (lon2 - lon1) * DEGREES_IN_RADIANS;
            latrad1 = lat1 * DEGREES_IN_RADIANS;
            latrad2 = lat2 * DEGREES_IN_RADIANS;

            a = Math.Pow(Math.Sin((lat2 - lat1) * DEGREES_IN_RADIANS / 2.0), 2) + Math.Cos(latrad1) * Math.Cos(latrad2) * Math.Pow(Math.Sin(dlon_rad / 2.0), 2);
            // Atan2 of √a and √(1−a) gives the central angle in radians, which the radius then
            // scales to miles.
            c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return c * EQUATORIAL_EARTH_RADIUS_MI;
        }
        #endregion



    }
}
