/*
 * View model for the dealer search list: it loads dealers near the device's current position or
 * those matching a typed query, wrapping each cloud result in a DisplayDealer. It publishes the
 * list, a found flag, a results caption and a refreshing flag for binding. Page_Appearing
 * subscribes to "PREFERRED_DEALER_UPDATE" messages and then loads dealers for the current
 * location. SearchDealersCommand uses the query when there is one and otherwise reloads by
 * location.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TK.CustomMap;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Location;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class DealerListViewModel : BaseViewModel
    {
        private ICloudService _cloudService;
        private readonly ILocationService _location;

        private ObservableCollection<DisplayDealer> _dealersList;
        public ICommand SearchDealersCommand { get; set; }

        /// <summary>
        /// The setter raises a change even for the same reference. Every load assigns a new
        /// collection, so the bound list rebuilds each time.
        /// </summary>
        public ObservableCollection<DisplayDealer> DealersList
        {
            get { return _dealersList; }
            set
            {
                _dealersList = value;
                OnPropertyChanged(nameof(DealersList));
            }
        }

        private string _searchq;
        public string SearchQuery
        {
            get { return _searchq; }
            set
            {
                if (value != _searchq)
                {
                    _searchq = value;
                    OnPropertyChanged(nameof(SearchQuery));
                }
            }
        }

        private string _searchResultsText;
        public string SearchResultsText
        {
            get { return _searchResultsText; }
            set
            {
                if (value != _searchResultsText)
                {
                    _searchResultsText = value;
                    OnPropertyChanged(nameof(SearchResultsText));
                }
            }
        }

        /// <summary>
        /// Starts true, so the list reads as having results until the first load sets it from the
        /// actual count.
        /// </summary>
        private bool _dealersFound = true;
        public bool DealersFound
        {
            get { return _dealersFound; }
            set
            {
                if (value != _dealersFound)
                {
                    _dealersFound = value;
                    OnPropertyChanged(nameof(DealersFound));
                }
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (value != _isRefreshing)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        public DealerListViewModel()
        {
            _cloudService = DependencyService.Get<ICloudService>();
            _location = DependencyService.Get<ILocationService>();
            SearchDealersCommand = new Command(async() => await OnSearchDealersCommandExecute());
        }

        /// <summary>
        /// An empty or null SearchQuery falls back to the location search. InitializeAsync resets
        /// IsRefreshing itself, so the final reset matters mainly for the query path.
        /// </summary>
        private async Task OnSearchDealersCommandExecute()
        {
            IsRefreshing = true;
            if (!string.IsNullOrEmpty(SearchQuery))
            {
                await GetDealersByQuery(SearchQuery);
            }
            else
            {
                await InitializeAsync();
            }

            IsRefreshing = false;
        }

        //Get a list of nearby dealers based on current location
        public async Task InitializeAsync()
        {
            IsRefreshing = true;
            // The location service is started only when it is not already running, so repeated
            // page appearances reuse it.
            if(!_location.IsLocationStarted)
                await _location.StartLocationService(TimeSpan.FromMilliseconds(1000), 1.0, true);
            Position position = _location.GetCurrentPosition();
            await GetDealers(position);
            // The caption is the localized "results for" text followed by the localized phrase for
            // the user's location.
            SearchResultsText = Globalization.Resx.AppResources.ResultsFor + Globalization.Resx.AppResources.YourLocation;
            IsRefreshing = false;
        }

        public string Title
        {
            get { return Globalization.Resx.AppResources.FindAuthorizedMercuryDealer; }
        }

        public async void Page_Appearing()
        {
            SubscribeToMessages();
            await InitializeAsync();
        }

        private void SubscribeToMessages()
        {
            // Each message carries a dealer id. The sender type must be ContentView and the
            // argument a string to match what DealerListView sends.
            MessagingCenter.Subscribe<ContentView, string>(this, "PREFERRED_DEALER_UPDATE", (sender, arg) =>
            {
                OnPreferredDealerUpdate(arg);
            });
        }

        private void OnPreferredDealerUpdate(string dealerId)
        {
            foreach (DisplayDealer dealer in DealersList)
            {
                // The flag is recomputed from the repository instead of taken from the message, so
                // both add and remove messages resolve to the stored state.
                if(dealer.Id == dealerId)
                {
                    dealer.IsPreferredDealer = dealer.CheckIsPreferredDealer();
                }
            }
        }

        //Get dealer info from latitude & longitude
        public async Task GetDealers(Position pos)
        {
            var dealers = await _cloudService.GetDealers(pos.Latitude, pos.Longitude);
            DealersList = new ObservableCollection<DisplayDealer>(dealers.Select(dealer => new DisplayDealer(dealer)).ToList());
            DealersFound = DealersList.Count > 0 ? true : false;
        }

        //Search for dealers
        public async Task GetDealersByQuery(string queryString)
        {
            // The old list is cleared first, so if the typed place cannot be located, the user
            // sees an empty list and DealersFound becomes false.
            DealersList?.Clear();
            // Matching trims and lower-cases the query, so " Demo " selects the locally built
            // sample dealer without any cloud call, and "special" asks the cloud service for its
            // special dealer set.
            if (queryString.Trim().ToLower() == "demo")
            {
                var dealers = new List<Core.Cloud.Models.Dealer>
                {
                    new Core.Cloud.Models.Dealer
                    {
                        // The sample sits at coordinates 0,0, so DisplayDealer.HasLocation reports
                        // false for it.
                        Address = "1234 Some St.",
                        Id="57099",
                        Name = "Demo Test Dealer",
                        GeoJson = new Core.Cloud.Models.GeoJsonPosition(0.0, 0.0),
                        Phone = "111-222-3333",
                        Url = "https://www.dealer-demo.example/en/us/",
                        Postal = "12345",
                        City = "Sampletown",
                        State = "WI",
                        Country = "USA"
                    }
                };
                DealersList = new ObservableCollection<DisplayDealer>(dealers.Select(dealer => new DisplayDealer(dealer)).ToList());
            }
            else if (queryString.Trim().ToLower() == "special")
            {
                var dealers = await _cloudService.GetSpecialDealers();
                DealersList = new ObservableCollection<DisplayDealer>(dealers.Select(dealer => new DisplayDealer(dealer)).ToList());
            }
            else
            {
                // Any other text is geocoded first, and a non-null location is then searched like
                // a device position.
                var googleLocation = await _cloudService.GetLocationFromQuery(queryString);
                if(googleLocation != null)
                {
                    var dealers = await _cloudService.GetDealers(googleLocation.lat, googleLocation.lng);
                    DealersList = new ObservableCollection<DisplayDealer>(dealers.Select(dealer => new DisplayDealer(dealer)).ToList());
                }
            }
            DealersFound = DealersList != null && DealersList.Count > 0  ? true : false;
            // The caption echoes the query as typed, untrimmed.
            SearchResultsText = Globalization.Resx.AppResources.ResultsFor + queryString;
        }
    }
}
