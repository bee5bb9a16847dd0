/*
 * Loads the current boat profile's saved faults, wraps them as display items grouped by engine,
 * and drives the pages that show them. PopulateProfiles picks a profile and pushes
 * SavedFaultsListPage bound to this same instance. Page_Appearing and Page_Disappearing then
 * subscribe and unsubscribe the message handlers and reload the list. A refresh first tries to
 * refresh the stored faults one at a time through the cloud service using _workingList, then
 * rebuilds the list from the profile. The same view model also clears faults after a confirmation
 * and calls or chooses a dealer.
 */
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using VesselViewMobile.Shared.Data;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Features.PreferredDealer;

namespace VesselViewMobile.UI.Features.Faults
{
    public class SavedFaultsListViewModel : BaseViewModel
    {
        // Private Declarations
        private List<IRealmFault> _workingList;
        /// <summary>
        /// Taken from DependencyService in the constructor; used for the sign-in check and for
        /// refreshing each stored fault.
        /// </summary>
        private ICloudService _cloud;
        private IProfileService _profileService;
        /// <summary>
        /// When set, Page_Appearing clears it and returns before subscribing to messages or
        /// reloading the list.
        /// </summary>
        private bool _isSelectingProfile = false;
        private bool _isOfflineProfileSelected = false;

        private bool _isRefreshing;
        private string _profileBoatName;

        private ICommand _refreshCommand;
        private ICommand _clearSavedFaultsCommand;
        private ICommand _callDealerCommand;

        private List<Grouping<string, DisplayFault>> _faultsGrouped;
        private List<DisplayFault> _savedFaults;
        private bool _hasSavedFaults;
        private bool _showClearFaults;

        // Getters and Setters
        #region Getters and Setters
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        public string ProfileBoatName
        {
            get
            {
                return _profileBoatName;
            }
            set
            {
                _profileBoatName = value;
                OnPropertyChanged(nameof(ProfileBoatName));
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand;
            }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }
        public ICommand ClearSavedFaultsCommand
        {
            get
            {
                return _clearSavedFaultsCommand;
            }
            set
            {
                _clearSavedFaultsCommand = value;
                OnPropertyChanged(nameof(ClearSavedFaultsCommand));
            }
        }

        public ICommand CallDealerCommand
        {
            get
            {
                return _callDealerCommand;
            }

            set
            {
                // Unlike the other setters, this raises PropertyChanged only when a different
                // command is assigned.
                if (value != _callDealerCommand)
                {
                    _callDealerCommand = value;
                    OnPropertyChanged(nameof(CallDealerCommand));
                }
            }
        }

        public List<Grouping<string, DisplayFault>> FaultsGrouped
        {
            get
            {
                return _faultsGrouped;
            }
            set
            {
                _faultsGrouped = value;
                OnPropertyChanged(nameof(FaultsGrouped));
            }
        }

        public List<DisplayFault> SavedFaults
        {
            get
            {
                return _savedFaults;
            }
            set
            {
                _savedFaults = value;
                OnPropertyChanged(nameof(SavedFaults));
            }
        }
        public bool HasSavedFaults
        {
            get
            {
                return _hasSavedFaults;
            }
            set
            {
                _hasSavedFaults = value;
                OnPropertyChanged(nameof(HasSavedFaults));
            }
        }
        public bool ShowClearFaults
        {
            get
            {
                return _showClearFaults;
            }
            set
            {
                _showClearFaults = value;
                OnPropertyChanged(nameof(ShowClearFaults));
            }
        }

        /// <summary>
        /// Filled in PopulateProfiles only when there is no current profile. It has no change
        /// notification, so it is assigned before the picker page is pushed.
        /// </summary>
        public ObservableCollection<IBoatProfile> ProfileList { get; set; }
        public ICommand ProfileTapCommand { get; set; }
        #endregion

        // Constructor
        public SavedFaultsListViewModel()
        {
            _cloud = DependencyService.Get<ICloudService>();
            _profileService = DependencyService.Get<IProfileService>();

            _workingList = new List<IRealmFault>();

            // Setup ICommand Function
            RefreshCommand = new Command(async () => await OnRefreshCommandExecute());
            ClearSavedFaultsCommand = new Command(OnClearSavedFaultsCommandExecuted);

            //Select profile command
            ProfileTapCommand = new Command<object>(async (arg) =>
            {
                // The body runs only when AcquireTapLock returns true, and ReleaseTapLock runs
                // after the push has completed or after the error is logged.
                if (this.AcquireTapLock())
                {
                    if (arg is IBoatProfile)
                    {
                        // The tapped profile becomes the service's current one before
                        // ProfileBoatName is read from Current, so the pushed page shows that
                        // boat's name and faults.
                        _profileService.SetOfflineProfile((arg as IBoatProfile).Id);
                        _isOfflineProfileSelected = true;
                        ProfileBoatName = _profileService.Current.BoatName;
                        // The new page gets this instance both as its argument and as its
                        // BindingContext, so it shares the list and the chosen profile.
                        var faultView = new SavedFaultsListPage(this);
                        faultView.BindingContext = this;
                        await Application.Current.MainPage.Navigation.PushAsync(faultView);
                    }
                    else
                    {
                        SystemLog.Instance.Error($"this should have been a profile...");
                    }
                    this.ReleaseTapLock();
                }

            });
            CallDealerCommand = new Command(async () => await CallDealerExecuted());
        }
        private void SubscribeToMessages()
        {
            // A new fault alert reloads the whole list from the profile; the fault passed with the
            // message is not used beyond triggering that reload.
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) =>
            {
                OnFaultAlert(arg);
            });

            // When the cloud service reports true, a full refresh runs. RefreshFaultData does
            // nothing while the user is signed out, so this catches up after a sign-in.
            MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate", async (service, value) =>
            {
                if (value)
                {
                    await OnRefreshCommandExecute();
                }
            });
        }
        /// <summary>
        /// Removes both subscriptions made in SubscribeToMessages. Page_Disappearing calls it so
        /// the handlers stop while the page is not shown.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Unsubscribe<ICloudService, bool>(this, "CloudAuthUpdate");
        }

        // Functions
        private void OnFaultAlert(IFault fault)
        {
            GetSavedFaults();
        }
        /// <summary>
        /// Shows a confirmation popup. Only its OK action clears the profile's faults and reloads
        /// the list, and Cancel leaves them untouched.
        /// </summary>
        private async void OnClearSavedFaultsCommandExecuted()
        {
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                AppResources.FaultsClear,
                AppResources.AreYouSure,
                AppResources.OK, () =>
                {
                    _profileService.ClearFaults();
                    GetSavedFaults();
                },
                AppResources.Cancel), true);
        }

        /// <summary>
        /// Cloud data is refreshed first, and only then is the list rebuilt from the profile, so it
        /// shows the refreshed faults. The reset of IsRefreshing is reached even after errors
        /// because each step catches its own exceptions.
        /// </summary>
        private async Task OnRefreshCommandExecute()
        {
            this.IsRefreshing = true;
            await RefreshFaultData();
            this.GetSavedFaults();
            this.GroupFaults();
            this.IsRefreshing = false;
        }

        private async Task RefreshFaultData()
        {
            // Signed-out users skip the cloud step entirely, and the caller then just reloads the
            // local list.
            if (!_cloud.IsUserAuthenticated) return;

            try
            {
                var faults = _profileService.Current.Faults;

                // When the profile has no faults, _workingList is not replaced and keeps whatever
                // an earlier run left in it.
                if (faults.Count > 0)
                {
                    _workingList = new List<IRealmFault>(faults);
                }
                await ProcessWorkingFaults();
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error(
                    $"{nameof(SavedFaultsListViewModel)}.{nameof(RefreshFaultData)}() msg: {e.Message}");
                // The exception is only logged, so OnRefreshCommandExecute still reloads the
                // saved faults and resets IsRefreshing.
            }

        }
        /// <summary>
        /// Refreshes faults one at a time. Each call handles only the first entry, and
        /// ProcessSavedFault removes it and calls back here for the next. For a list A, B, C this
        /// refreshes A, then B, then C, and it ends when the list is empty.
        /// </summary>
        private async Task ProcessWorkingFaults()
        {
            if (_workingList != null && _workingList.Count > 0)
            {
                await ProcessSavedFault(_workingList[0]);
            }
        }
        /// <summary>
        /// If refreshing a fault throws, the error is logged and the chain stops there. For A, B, C
        /// failing at B, only A is refreshed, and B and C stay in _workingList.
        /// </summary>
        private async Task ProcessSavedFault(IRealmFault fault)
        {
            try
            {
                await _cloud.RefreshFault(fault);
                _workingList.Remove(fault);
                await ProcessWorkingFaults();
            }
            catch (Exception e)
            {
                var message = e.Message;
                SystemLog.Instance.Error(message);

            }
        }
        private void AddSavedFault(DisplayFault fault)
        {
            if (_savedFaults != null)
            {
                _savedFaults.Remove(_savedFaults.First(f => f.FaultKey == fault.FaultKey && f.EngineId == fault.EngineId));
                _savedFaults.Add(fault);
            }

            GroupFaults();
        }

        private void GetSavedFaults()
        {
            try
            {
                // Deleted and blocked faults are filtered out before each remaining one is wrapped
                // in a DisplayFault. The property setters then notify the bound views.
                var faults = _profileService.Current.Faults.Where(f => !f.IsDeleted && !f.IsBlocked);
                SavedFaults = faults.Select(savedFault => new DisplayFault(savedFault)).ToList();
                GroupFaults();
                HasSavedFaults = SavedFaults.Count > 0;

            }
            catch (Exception e)
            {
                var message = e.Message;
            }
        }

        private void GroupFaults()
        {
            if (SavedFaults != null && SavedFaults.Count > 0)
            {
                try
                {
                    // The faults are sorted by engine name and then newest first before grouping,
                    // so the groups come in engine-name order and each group lists its faults
                    // newest first. Faults on "Port" at 10:00 and 11:00 and on "Stbd" at 9:00 give
                    // Port (11:00, 10:00), then Stbd (9:00).
                    var grouped = from fault in SavedFaults
                                  orderby fault.EngineDisplayName, fault.TimeStamp descending
                                  group fault by fault.EngineDisplayName into faultGroup
                                  select new Grouping<string, DisplayFault>(faultGroup.Key, faultGroup);

                    FaultsGrouped = new List<Grouping<string, DisplayFault>>(grouped);
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error(e.Message);
                }
            }
        }

        /// <summary>
        /// Called when the list page appears. It subscribes to messages, reloads the faults and
        /// shows the clear option only while a module is connected. It starts a cloud refresh when
        /// any fault is still unprocessed and the user is signed in.
        /// </summary>
        public void Page_Appearing()
        {
            //Issues with keeping the selected profile when coming back on the flow
            if (_isSelectingProfile)
            {
                _isSelectingProfile = false;
                return;
            }


            SubscribeToMessages();
            GetSavedFaults();
            ShowClearFaults = DependencyService.Get<IBLEService>().IsModuleConnected;
            if (SavedFaults.Any(f => f.IsProcessed == false) && _cloud.IsUserAuthenticated)
            {
                // The refresh is started without being awaited, so this method returns while the
                // refresh is still running and IsRefreshing reports its progress.
                OnRefreshCommandExecute();
            }
        }
        public void Page_Disappearing()
        {
            UnsubscribeFromMessages();
        }

        //If there is no module connected it will take the last used Profile, if there are more than one it gives the option to select the profile
        public async void PopulateProfiles()
        {
            // Without a connected module, the offline profile is set before Current is checked, so
            // the result of that call decides whether a profile has to be picked.
            if (!DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                _profileService.SetOfflineProfile(String.Empty);
            }

            // A current profile goes straight to the fault list. Otherwise the number of saved
            // profiles decides the next step.
            if (_profileService.Current != null)
            {
                ProfileBoatName = _profileService.Current.BoatName;
                var faultView = new SavedFaultsListPage(this);
                faultView.BindingContext = this;
                await Application.Current.MainPage.Navigation.PushAsync(faultView);
            }
            else
            {
                var profiles = _profileService.GetProfiles().ToList();
                ProfileList = new ObservableCollection<IBoatProfile>(profiles);

                // With no saved profiles, an alert explains that a profile is required and no page
                // is pushed.
                if (ProfileList.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                        AppResources.ObservedFaults,
                        AppResources.SavedProfileRequiredToViewObservedFaults,
                        AppResources.OK, null, false), true);
                    return;
                }

                //Auto-choose profile if there is only one
                if (profiles.Count == 1)
                {
                    // Exactly one profile is chosen automatically, the same way ProfileTapCommand
                    // handles a tapped profile.
                    _profileService.SetOfflineProfile(profiles[0].Id);
                    ProfileBoatName = _profileService.Current.BoatName;
                    var faultView = new SavedFaultsListPage(this);
                    faultView.BindingContext = this;
                    await Application.Current.MainPage.Navigation.PushAsync(faultView);
                }
                else
                {
                    // Two or more profiles open the picker bound to this instance, so it can use
                    // ProfileList and ProfileTapCommand.
                    var savedMaintenanceView = new SelectProfileView();
                    savedMaintenanceView.BindingContext = this;
                    await Application.Current.MainPage.Navigation.PushAsync(savedMaintenanceView);
                }
            }
        }

        private async Task CallDealerExecuted()
        {
            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>{
                {"Action", "Call Dealer" }});
            try
            {
                // Deleted dealers are dropped, and the remaining count picks the action. One
                // dealer is called, several open the preferred dealer list, and none opens the
                // full dealer list.
                List<IPreferredDealer> dealers = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPreferredDealer>();

                ObservableCollection<IPreferredDealer> preferredDealers = new ObservableCollection<IPreferredDealer>(dealers.Where(dealer =>
                    !dealer.IsDeleted).ToList());

                // One Dealer -> Call
                if (preferredDealers.Count == 1)
                {
                    bool shouldShowPopup = true;
                    // fix for iOS 13.4 bug: Calls end before they begin because iPhone assumes the call can't be completed when the app lags or loses focus when presenting the native call dialog
                    if (Device.RuntimePlatform == Device.iOS) {
                        IDeviceInfo di = DependencyService.Get<IDeviceInfo>();
                        // Only versions containing a dot are parsed, and the popup is skipped from
                        // 10.3 upward. For "13.4" the major part 13 is above 10. For "10.3" the
                        // minor part 3 meets the limit. "10.2", "9.3" or a version with no dot
                        // keep the popup.
                        if (di.OsVersion.Contains('.')) {
                            var version = di?.OsVersion.Split('.');
                            int versionMajor = Convert.ToInt32(version[0]); // before decimal point
                            if (versionMajor > 10) {
                                shouldShowPopup = false;
                            } else if (versionMajor == 10 && Convert.ToInt32(version[1]) >= 3) {
                                shouldShowPopup = false;
                            }
                        }
                    }
                    if (shouldShowPopup) {
                        // showing popup seems to prevent ios "call interruption" issue
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                            preferredDealers[0].Phone, AppResources.Call + " " + preferredDealers[0].Name,
                            AppResources.Call, () =>
                            {
                                // The popup's Call action dials the same tel: number that the
                                // direct path below uses.
                                Device.OpenUri(new Uri("tel:" + preferredDealers[0].Phone));
                            }, AppResources.Cancel), true);
                    } else {
                        Device.OpenUri(new Uri("tel:" + preferredDealers[0].Phone));
                    }
                }
                // More Than One Dealer -> Go to preferred dealer list
                else if (preferredDealers.Count > 1)
                {
                    var dealerListViewModel = new PreferredDealerListViewModel { RedirectIfNoDealers = true };
                    var dealerListPage = new PreferredDealerListPage(dealerListViewModel);
                    await Application.Current.MainPage.Navigation.PushAsync(dealerListPage);
                }
                // No Dealers -> Go to list of all dealers
                else if (preferredDealers.Count == 0)
                {
                    var manufacturerListPage = new DealerListPage(new DealerListViewModel());
                    await Application.Current.MainPage.Navigation.PushAsync(manufacturerListPage);
                }
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"{nameof(MaintenanceViewModel)}.{nameof(CallDealerExecuted)}() msg: {e}");
            }
        }
    }
}
