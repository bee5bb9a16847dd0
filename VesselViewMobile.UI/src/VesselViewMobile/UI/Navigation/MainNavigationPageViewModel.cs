/*
 * Drives the app's main screen. It holds the four carousel pages and the selected one, the
 * Bluetooth module status indicator, and the commands behind the menu, wireless and web buttons.
 * The constructor subscribes to MessagingCenter messages from the Bluetooth, engine, fault, cloud
 * and device-data services. Each handler updates state here or shows popups, toasts, notifications
 * or pushed pages on the main thread. The latest engine-activity snapshot is kept in one field and
 * gates both fault and maintenance alerts. Performance, weather and location services start from
 * the constructor only when the legal flags allow it. TryConnectToLastModule, CheckLocationEnabled
 * and AskForNotificationPermissions are left for callers to invoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Weather;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Features.Checklists;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.UI.Features.History;
using VesselViewMobile.UI.Features.Map;
using VesselViewMobile.UI.Features.Module;
using VesselViewMobile.UI.Features.Weather;
using VesselViewMobile.UI.Features.WebView;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.UI.Views;
using Xamarin.Forms;

using VesselViewMobile.Shared.BLE;
using System.Windows.Input;
using GenericDataAccess;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.DeviceData;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using Xamarin.Forms.PlatformConfiguration;
using VesselViewMobile.Core.Location;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.Core.Engine.Models;

using Plugin.Toasts;
using VesselViewMobile.UI.Controls.Popups;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Features.UserProfile;
using VesselViewMobile.Cloud;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Shared.BLE.Models;
using Newtonsoft.Json.Linq;
using VesselViewMobile.Core.Settings;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Navigation
{
    /// <summary>
    /// Implements INavigation so it can be the sender of MAIN_NAVIGATION_CHANGED. Subscriptions are
    /// keyed on this instance, so UnsubscribeFromMessages removes only those held by this object.
    /// </summary>
    public class MainNavigationPageViewModel : BaseViewModel

        , INavigation
    {
        /// <summary>
        /// Message name sent by SetCurrentPage, with this object as an INavigation sender and the
        /// new page index cast to MainViews as payload.
        /// </summary>
        public static string MAIN_NAVIGATION_CHANGED = "MainNavigationChanged";

        /// <summary>
        /// The phone's general ("g") and full ("f") date-time patterns, in the 12- or 24-hour
        /// clock it is set to.
        /// </summary>
        public static string deviceG_Format => System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + DeviceTimePattern;
        /// <summary>
        /// Example: on an en-US phone set to the 12-hour clock, deviceG_Format reads "M/d/yyyy h:mm
        /// tt" and this one reads "dddd, MMMM d, yyyy h:mm tt". With the 24-hour clock both end in
        /// "HH:mm" instead.
        /// </summary>
        public static string deviceF_Format => System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern + " " + DeviceTimePattern;
        /// <summary>
        /// Resolved on every read, so a change to the phone's clock setting shows up the next time
        /// either format is read.
        /// </summary>
        private static string DeviceTimePattern => DependencyService.Get<ISystemSetting>().CheckIs24TimeFormat() ? "HH:mm" : "h:mm tt";

        private bool _faultsAltered;
		/// <summary>
		/// Maps an engine id to the time its last maintenance alert was let through.
		/// OnMaintenanceDue uses it to hold back repeats for the same engine within ten minutes.
		/// </summary>
		private Dictionary<int, DateTime> _previouslyNotifiedMaintenance = new Dictionary<int, DateTime>();
		private Dictionary<int, bool> _EnginesNotified = new Dictionary<int, bool>();
        /// <summary>
        /// Set the first time CheckLocationEnabled finds location off, so that prompt is shown at
        /// most once per instance of this view model.
        /// </summary>
        private bool _locSettingsAsked;
		/// <summary>
		/// Holds the payload of the user-initiated connection event. While it is true, CONNECTING
		/// and CONNECTED state changes neither show the connection popup nor set the indicator.
		/// </summary>
		private bool _userDisconnected;
		/// <summary>
		/// True from just before a CONNECTING popup push until that push finishes. On Android a
		/// CONNECTED event arriving in that window does not push a second connection page.
		/// </summary>
		private bool _ConnectionViewIsLoading;
		private DateTime _lastFaultAlert;
        /// <summary>
        /// Last maintenance page pushed from a toast, kept so it can be disposed before a new one
        /// replaces it.
        /// </summary>
        private MaintenanceView _maintenanceView;
        /// <summary>
        /// Latest engine-activity snapshot, read flag by flag in CheckEngineIsActive. Until the
        /// first message arrives it is a newly constructed ActiveEngines.
        /// </summary>
        private ActiveEngines _activeEngines = new ActiveEngines();

        // Pages
        private ObservableCollection<ICarouselViewModel> _pages;

        /// <summary>
        /// Carousel pages built once by BuildNavPages, in the order engine no-connection, map,
        /// history, checklist. SetCurrentPage indexes into this collection by position.
        /// </summary>
        public ObservableCollection<ICarouselViewModel> Pages
        {
            get
            {
                return _pages;
            }
            set
            {
                OnPropertyChanged(nameof(Pages));
            }
        }

        // Selected View Data
        private ICarouselViewModel _currentPage;

        public ICarouselViewModel CurrentPage
        {
            get 
            {
                return _currentPage;
            }
            set
            {
                // Usage metrics go out only when the page actually changes. Assigning the same
                // page again still goes through SetObservableProperty below but logs nothing.
                if (_currentPage != value)
                {
                    if (value is EngineMainNoConnectionViewModel)
                    {
                        // One view model type serves two metric targets. If its view's content is
                        // bound to an EngineMainBaseViewModel, the tap is logged as the engine
                        // page; any other binding context is logged as the speed page.
                        if (((value as EngineMainNoConnectionViewModel).View.Content).BindingContext is EngineMainBaseViewModel)
                        {
                            MetricsManager.TrackEvent(eEventCategory.LinkUsage, "Main Navigigation Tapped", new Dictionary<string, string>() { { "Target", "Engine Page" } });
                        }
                        else
                        {
                            MetricsManager.TrackEvent(eEventCategory.LinkUsage, "Main Navigigation Tapped", new Dictionary<string, string>() { { "Target", "Speed Page" } });
                        }
                    }
                    if (value is MapMainViewModel)
                    {
                        MetricsManager.TrackEvent(eEventCategory.LinkUsage, "Main Navigigation Tapped", new Dictionary<string, string>() { { "Target", "Map Page" } });
                    }
                    if (value is HistoryMainViewModel)
                    {
                        MetricsManager.TrackEvent(eEventCategory.LinkUsage, "Main Navigigation Tapped", new Dictionary<string, string>() { { "Target", "Calendar Page" } });
                    }
                    if (value is CheckListMainViewModel)
                    {
                        MetricsManager.TrackEvent(eEventCategory.LinkUsage, "Main Navigigation Tapped", new Dictionary<string, string>() { { "Target", "Checklists Page" } });
                    }
                }
                SetObservableProperty(ref _currentPage, value);
            }
        }

        // Status indicator
        private BLEStatusIndicator _statusIndicator = BLEStatusIndicator.Disconnected;

        public BLEStatusIndicator StatusIndicator
        {
            get
            {
                return _statusIndicator;
            }
            set
            {
                // Change notification is raised only when the value differs, so repeated Connected
                // or Disconnected events cause no extra UI updates.
                if (value != _statusIndicator)
                {
                    _statusIndicator = value;
                    OnPropertyChanged(nameof(StatusIndicator));
                }
            }
        }

        // Command
        ICommand _toggleMenuCommand;
        /// <summary>
        /// Bound command that only broadcasts TOGGLE_MORE_MENU; whatever shows the menu listens for
        /// that message.
        /// </summary>
        public ICommand ToggleMenuCommand
        {
            get
            {
                return _toggleMenuCommand;
            }
            set
            {
                _toggleMenuCommand = value;
                OnPropertyChanged(nameof(ToggleMenuCommand));
            }
        }


        // Command
        ICommand _wirelessTapCommand;
        /// <summary>
        /// Bound command running OnWirelessTapExecuted, which checks location permission on Android
        /// before opening the module list.
        /// </summary>
        public ICommand WirelessTapCommand
        {
            get
            {
                return _wirelessTapCommand;
            }
            set
            {
                _wirelessTapCommand = value;
                OnPropertyChanged(nameof(WirelessTapCommand));
            }
        }

        ICommand _mainWebpageTapCommand;
        /// <summary>
        /// Bound command that opens the web page through OnMainWebPageTapExecuted.
        /// </summary>
        public ICommand MainWebPageTapCommand
        {
            get
            {
                return _mainWebpageTapCommand;
            }
            set
            {
                _mainWebpageTapCommand = value;
                OnPropertyChanged(nameof(MainWebPageTapCommand));
            }
        }

        // IsVisible
        private bool _isVisible;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        #region Commands
        

        /// <summary>
        /// A second tap while the lock is held does nothing, so one tap pushes at most one page.
        /// The page and its view model are built on a thread-pool task, and the lock is released
        /// only after the push completes.
        /// </summary>
        private async void OnMainWebPageTapExecuted()
        {
            if (this.AcquireTapLock())
            {
                var page = await Task.Run(() => {
                    var p = new WebViewPageX();
                    var vm = new WebViewPageXViewModel(p, "https://www.marine-engines.example/en/us/");
                    return p;
                });

                await Application.Current.MainPage.Navigation.PushAsync(page);
                this.ReleaseTapLock();
            }
        }

        #endregion Commands

        /// <summary>
        /// Services start only when the ShowLegal application property is false or the stored
        /// AcceptedLegal flag is exactly the string "true". The start runs on a background task
        /// that is not awaited, so the constructor returns before weather and location begin.
        /// </summary>
        public MainNavigationPageViewModel()
        {
            // Initial page setup
            string legalFlag = DependencyService.Get<IRepositoryHelper>().GetProperty("AcceptedLegal");

            if (!(bool)Application.Current.Properties["ShowLegal"] || string.Equals(legalFlag, "true"))
            {
                Task.Run(async () => await this.StartServices());
            }

            #region MessagingCenter Subscribers
            // Clears any subscriptions this instance holds before subscribing, so each handler
            // below is registered once.
            UnsubscribeFromMessages();

            // Fault alerts are wired only when the fault service announces its start; see
            // ListenForFaults.
            MessagingCenter.Subscribe<IFaultService, bool>(this, FaultConstants.START_FAULT_SERVICE, (sender, args) =>
            {
                ListenForFaults();
            });

            // Maintenance alerts are subscribed directly, with no start message to wait for.
            ListenForMaintenance();

            // Build and Load each page view
            BuildNavPages();

            // Set Nav View
            MessagingCenter.Subscribe<ICarouselViewModel, MainViews>(this, "SetCurrentView", (sender, arg) =>
            {
                // The MainViews value is cast straight to an int, so its number selects a page in
                // Pages by position.
                this.SetCurrentPage((int)arg);
            });

            // Hook for ble disconnect
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                // Disconnect messages go through UpdateBLEStatus, which also decides whether to
                // alert the user.
                UpdateBLEStatus(arg);
            });

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                // Update the UI based on the BLE state change. Usually to show something an overlay.
                this.OnBleStateChanged(arg);
            });

            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) =>
            {
                // Control the Engine data visibility based on which engines are on.
                this.OnEngineActiveEngineUpdate(payload);
            });

            // Requested by the cloud service; the page opens after the delay in
            // OnShowUserProfilePage.
            MessagingCenter.Subscribe<ICloudService>(this, "ShowUserProfilePage", async (sender) =>
            {
                await OnShowUserProfilePage();
            });

            MessagingCenter.Subscribe<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, (sender, arg) =>
            {
                // Stored for OnBleStateChanged, which ignores connecting and connected states
                // while this is true.
                _userDisconnected = arg;
            });

            MessagingCenter.Subscribe<DeviceDataService>(this, "RequestUnsubscribeFromMessages", (sender) =>
            {
                // After this runs, the instance no longer reacts to any of the messages subscribed
                // here, this request included.
                UnsubscribeFromMessages();
            });
            #endregion MessagingCenter Subscribers

            #region Commands

            // Command to toggle the 'More' menu
            ToggleMenuCommand = new Command(new Action<object>(OnToggleMenuCommandExecuted));
            WirelessTapCommand = new Command(OnWirelessTapExecuted);
            MainWebPageTapCommand = new Command(OnMainWebPageTapExecuted);
            #endregion Commands

            // If module is already connected, then set the iodicator to conn
            if(DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                // Covers a module that connected before this view model existed, since the
                // subscriptions above only receive messages sent from now on.
                StatusIndicator = BLEStatusIndicator.Connected;
            }
        }

        /// <summary>
        /// Removes every MessagingCenter subscription this instance may hold, including the
        /// fault-alert and maintenance ones added by ListenForFaults and ListenForMaintenance. The
        /// discovery subscription used by TryConnectToLastModule is removed by that method itself.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IFaultService, bool>(this, FaultConstants.START_FAULT_SERVICE);
            MessagingCenter.Unsubscribe<ICarouselViewModel, MainViews>(this, "SetCurrentView");
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Unsubscribe<IEngineService, int>(this, EngineConstants.ENGINE_MAINTENANCE_DUE);
            MessagingCenter.Unsubscribe<ICloudService>(this, "ShowUserProfilePage");
            MessagingCenter.Unsubscribe<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT);
            MessagingCenter.Unsubscribe<DeviceDataService>(this, "RequestUnsubscribeFromMessages");
        }

        /// <summary>
        /// Replaces the whole snapshot rather than merging. Later fault and maintenance checks read
        /// only this latest payload.
        /// </summary>
        private void OnEngineActiveEngineUpdate(ActiveEngines payload)
        {
            _activeEngines = payload;
        }

        /// <summary>
        /// Maps engine ids 1 to 4 to their flags. Any other id, such as 0 or 5, counts as inactive,
        /// so alerts for it are dropped.
        /// </summary>
        private bool CheckEngineIsActive(int engineId)
        {
            var isActive = false;
            switch (engineId)
            {
                case 1:
                    isActive = _activeEngines.Engine1;
                    break;
                case 2:
                    isActive = _activeEngines.Engine2;
                    break;
                case 3:
                    isActive = _activeEngines.Engine3;
                    break;
                case 4:
                    isActive = _activeEngines.Engine4;
                    break;
                default:
                    break;
            }

            return isActive;
        }

        /// <summary>
        /// Only the exact strings CONNECTING, CONNECTED and DISCONNECTED are acted on; any other
        /// state is ignored.
        /// </summary>
        private void OnBleStateChanged(string state)
        {
            if (state == "CONNECTING")
            {
                if(_userDisconnected)
                {
                    return;
                }

                // Popup stack checks and pushes run inside BeginInvokeOnMainThread, so they happen
                // after this handler has returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Checked on the main thread right before pushing, so repeated CONNECTING
                    // messages leave one connection page open.
                    if(PopupNavigation.Instance.PopupStack.Any(x => x is CommunicationPage))
                    {
                        // Only open if it doesn't already exist
                        return;
                    }
                    _ConnectionViewIsLoading = true;
                    SystemLog.Instance.Info("MainNavigationPageViewModel.OnBleStateChanged: CONNECTING - Launching Connection Status page.");

                    // Create new page
                    var commPage = new CommunicationPage(null);

                    MetricsManager.TrackEvent(eEventCategory.ModuleConnection, "Scan Available Devices", null);

                    // Show communication page:
                    await PopupNavigation.Instance.PushAsync(commPage, true);
                    // Cleared after the push finishes; read by the Android branch of the CONNECTED
                    // case.
                    _ConnectionViewIsLoading = false;
                });
            }
            else if (state == "CONNECTED")
            {
                // Returning here also skips the indicator update at the end of this branch, so the
                // indicator is left unchanged on CONNECTED after a user-initiated disconnect.
                if (_userDisconnected)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A disconnect alert left by SendDisconnectAlert is cleared, along with every
                    // other popup, before the connection page is considered. A failure while
                    // popping is logged and the flow continues.
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is ModalDisconnectedPage)) 
                    {
                        try
                        {
                            // Pop pages
                            if (PopupNavigation.Instance.PopupStack.Count > 0)
                            {
                                await PopupNavigation.Instance.PopAllAsync(true);
                            }
                        }
                        catch (Exception sysError)
                        {
                            SystemLog.Instance.Error("MainNavigationPageViewModel.OnBleStateChanged CONNECTED - Error removing popup windows. msg:" + sysError.Message);
                        }
                    }

                    // Checked after the pops, so a connection page that was cleared together with
                    // the disconnect alert can be pushed again below.
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is CommunicationPage))
                    {
                        // If modal page is already open then don't open again.
                        return;
                    }

                    MetricsManager.TrackEvent(eEventCategory.ModuleConnection, "Scan Available Devices", null);

                    // If we are in the background - don't show the view
                    if ((Device.RuntimePlatform == Device.Android && !_ConnectionViewIsLoading) ||
                        (Device.RuntimePlatform == Device.iOS && PhoneStatus.ApplicationState == AppState.Foreground))
                    {
                        // Android pushes unless a CONNECTING push is still in progress, and iOS
                        // pushes only while the app is in the foreground. Other platforms never
                        // push here.
                        SystemLog.Instance.Info("MainNavigationPageViewModel.OnBleStateChanged: CONNECTED - Launching Connection Status page.");
                        
                        CommunicationPage commPage = new CommunicationPage(null);

                        // Show communication page:
                        await PopupNavigation.Instance.PushAsync(commPage, true);
                    }

                });

                // Set right away, before the queued popup work runs.
                StatusIndicator = BLEStatusIndicator.Connected;
            }
            else if (state == "DISCONNECTED")
            {
                // Only the indicator changes here; the disconnect alert comes through
                // UpdateBLEStatus instead.
                StatusIndicator = BLEStatusIndicator.Disconnected;
            }
        }

        private void OnToggleMenuCommandExecuted(object obj)
        {
            // Sent with this view model as sender and no payload.
            MessagingCenter.Send(this, "TOGGLE_MORE_MENU");
        }

        /// <summary>
        /// Uses the same tap lock as the web page command. On Android a missing Location permission
        /// is requested; if it is still denied, an alert offering the app settings is shown, the
        /// lock is released and no page opens. Other platforms skip the check and go straight to
        /// the module list.
        /// </summary>
        private async void OnWirelessTapExecuted()
        {
            if (this.AcquireTapLock())
            {
                // Check for location permissions
                if (Device.RuntimePlatform == Device.Android)
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (status != PermissionStatus.Granted) // iOS has auto permissions management. Android is first time
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
                        status = results[Permission.Location];

                        if (status != PermissionStatus.Granted)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Location,
                              AppResources.PermissionDenied, AppResources.Settings, () =>
                              {
                                  CrossPermissions.Current.OpenAppSettings();
                              }, AppResources.OK), true);

                            SystemLog.Instance.Info("PERMISSION DENIED! User has denied Location permission. MainNavigationPageViewModel.OnWirelessTapExecuted");
                            this.ReleaseTapLock();
                            return;
                        }
                    }
                }

                // Built on a thread-pool task and pushed onto the main page's navigation stack.
                // The lock is released only after that push.
                var page = await Task.Run(() => {
                    return new ConnectedModulesListPage();
                });

                // Launch the Modal View
                await Application.Current.MainPage.Navigation.PushAsync(page);
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Runs once from the constructor and fills the backing field directly. The add order fixes
        /// the indexes used by SetCurrentPage and the SetCurrentView message, and the final
        /// assignment of page 0 also logs its metric, since CurrentPage starts as null.
        /// </summary>
        private void BuildNavPages() {
            _pages = new ObservableCollection<ICarouselViewModel>();

            #region "Analytics"
            var eveVM = new EngineMainNoConnectionViewModel();
            Pages.Add(eveVM); 
			#endregion

            #region "Map Page"
            var mapVM = new MapMainViewModel();
            Pages.Add(mapVM); 
			#endregion

			#region "History Page"
			HistoryMainViewModel historyVM = new HistoryMainViewModel();
            // History is the only page initialized here before being added.
            historyVM.Initialize();
			Pages.Add(historyVM);
			#endregion

			#region "CheckList Page"
			CheckListMainViewModel checkListVM = new CheckListMainViewModel();
			Pages.Add(checkListVM);
			#endregion


			// Set the first page to be active.
			CurrentPage = Pages[0];
		}

        /// <summary>
        /// Sets the current page, based on a passed in int. Not sure how scalable this is.
        /// </summary>
        /// <param name="index"></param>
        public void SetCurrentPage(int index)
        {
            // Indexes outside 0 to Pages.Count - 1 are silently ignored. With four pages, 3
            // selects the checklist page, while 4 or -1 changes nothing.
            if (index >= 0 && index <= Pages.Count - 1)
            {
                // Listeners are told before CurrentPage moves, so a handler reading CurrentPage
                // still sees the old page.
                MessagingCenter.Send<INavigation, MainViews>(this, MAIN_NAVIGATION_CHANGED, (MainViews)index);

                CurrentPage = Pages[index];
            }
        }

        public void AskForNotificationPermissions()
        {
            // Null-conditional call: if no INotify implementation is registered, nothing happens.
            DependencyService.Get<INotify>()?.AskForNotificationPermissions();
        }

        /// <summary>
        /// Prompts at most once per instance, and only when location is off. The flag is set before
        /// any prompt, so later calls do nothing even if the user cancelled. Platforms other than
        /// Android and iOS set the flag and show nothing.
        /// </summary>
        public async Task CheckLocationEnabled()
        {
            // Check for location services
            var locSrv = DependencyService.Get<ILocationService>();

            if(locSrv.IsLocationEnabled == false && !_locSettingsAsked) // if not enabled, then prompt user to enable before advancing.
            {
                var message = AppResources.LocationMustBeEnabled;
                _locSettingsAsked = true;

                // Check device and OS level of device
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:

                        // Ask the panel to enable it?
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Location,
                                message, AppResources.Settings, ()=> {
                                    DependencyService.Get<ISystemSetting>().NavToLocationSettings();
                                }, AppResources.Cancel), true);
                        break;
                    case Device.iOS:
                        int osLevel = 0;
                        try
                        {
                            // Takes the major version as the text before the first dot. For
                            // example, "12.4" gives 12 and an alert with a Settings button, while
                            // "7.1" gives 7 and, like any unparsable string (which becomes 0),
                            // gets an OK-only alert.
                            osLevel = Convert.ToInt32(DependencyService.Get<VesselViewMobile.Shared.Device.IDeviceInfo>().OsVersion.Split('.')[0]);
                        }
                        catch (Exception)
                        {
                            osLevel = 0;
                        }
                        if (osLevel > 7)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Location,
                                            message, AppResources.Settings, () => {
                                DependencyService.Get<ISystemSetting>().NavToLocationSettings();
                            }, AppResources.Cancel), true);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Location,
                                message, AppResources.OK, null, false), true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// DependencyService creates the performance service on its first request; the result is
        /// not kept here. Weather and then location are started in that order, each awaited.
        /// </summary>
        public async Task StartServices()
        {
            DependencyService.Get<VesselViewMobile.Core.Performance.IPerformanceDataService>();
            await StartWeatherDataFeed();
            // Start Location service
            await StartLocationDataFeed();
        }

        /// <summary>
        /// A denied permission is only logged. The code still checks whether location is enabled
        /// and may start the service anyway.
        /// </summary>
        private async Task StartLocationDataFeed()
        {
            // Get provider
            ILocationService loc = DependencyService.Get<ILocationService>();

            //Check for permissions
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
                status = results[Permission.Location];

                if(status != PermissionStatus.Granted)
                {
                    SystemLog.Instance.Info("PERMISSION DENIED! User has denied Location permission. MainNavigationPageViewModel.StartLocationDataFeed");
                }
            }

            // Check if service enabled
            if (loc.IsLocationEnabled == true)
            {
                // A running service is stopped first, so the start below always begins from a
                // stopped service with these arguments: 1000 ms, 1.0 and true.
                if (loc.IsLocationStarted == true)
                {
                    await loc.StopLocationService();

                }
                await loc.StartLocationService(TimeSpan.FromMilliseconds(1000), 1.0, true);
            }
            else
            {
                // Location Services are disabled
                SystemLog.Instance.Info("############# Location Services are currently disabled. #############");
            }
        }

        /// <summary>
        /// Returns true only when the last module's address was seen during a three-second scan and
        /// a connect was requested; it does not wait for the connection itself. Returns false when
        /// easy connect is off, no LastConnection is stored, no profile exists for it, Bluetooth is
        /// off, or a module is already connected.
        /// </summary>
        public async Task<bool> TryConnectToLastModule()
        {
            if (DependencyService.Get<IUserSettings>().EasyConnectSelection == OnOffToggle.Off)
            {
                return false;
            }

            var lastConnection = DependencyService.Get<IRepositoryHelper>().GetProperty("LastConnection");
            if (lastConnection != null)
            {
                var lastProfile = DependencyService.Get<IRepositoryHelper>().GetProfilesForModuleId(lastConnection).FirstOrDefault();

                if (lastProfile == null)
                {
                    return false;
                }

                var ble = DependencyService.Get<IBLEService>();

                if (ble.IsBluetoothEnabled && !ble.IsModuleConnected)
                {
                    bool success = false;

                    // The handler runs for each device discovered during the scan and compares its
                    // address with the stored one. success is captured by the closure and read
                    // after the scan ends.
                    MessagingCenter.Subscribe<IBLEService, GenericDataAccess.ConnectedModules.IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, (sender, dinfo) => {

                        if (dinfo.Address == lastConnection)
                        {
                            SystemLog.Instance.Info("AutoConnect to module address: " + dinfo.Address);
                            ble.ConnectToDevice(dinfo.Address);
                            MetricsManager.TrackEvent(eEventCategory.ModuleConnection, "Module Connected", new Dictionary<string, string> { { "Mode", "Auto" } });
                            success = true;
                        }
                    });

                    await ble.StartScanning();
                    // The scan window is fixed at 3000 ms. Scanning stops and the discovery
                    // subscription is removed before returning, whether or not a match came.
                    await Task.Delay(3000);
                    ble.StopScanning();

                    MessagingCenter.Unsubscribe<IBLEService, GenericDataAccess.ConnectedModules.IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);

                    return success;
                }
            }

            return false;
        }

        private async Task StartWeatherDataFeed()
        {
            // Awaited, so StartServices moves on to location only after the weather service start
            // completes.
            await DependencyService.Get<IWeatherService>().StartWeatherService();
        }

		/// <summary>
		/// Waits one second before pushing the profile page. Any exception from creating or pushing
		/// it is logged and not rethrown.
		/// </summary>
		private async Task OnShowUserProfilePage()
		{
			try
			{
				await Task.Delay(1000);
				var userProfilePage = new UserProfilePage();
				await Application.Current.MainPage.Navigation.PushAsync(userProfilePage);
			}
			catch (Exception sysError)
			{
				SystemLog.Instance.Error("MainNavigationPageViewModel.OnShowUserProfilePage msg: " + sysError.Message);
			}
		}

        private void ListenForFaults()
        {
            // The fault service starts again on each connection; one subscription stays.
            MessagingCenter.Unsubscribe<IFaultService, VesselViewMobile.Core.Faults.Models.IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Subscribe<IFaultService, VesselViewMobile.Core.Faults.Models.IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) => {
                
				SendFaultAlert(arg);
			
            });
        }

		/// <summary>
		/// The engine id comes from the fault's position. An alert goes out only for an active
		/// fault on an engine CheckEngineIsActive reports as active, and only if the fault is not
		/// marked ignored under its fault key. The phone then buzzes and a notification is sent
		/// whose id is that engine id cast to NotificationId.
		/// </summary>
		private void SendFaultAlert(IFault fault)
		{
            var faultService = DependencyService.Get<IFaultService>();
            var notificationService = DependencyService.Get<INotify>();

            var engineId = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            if (fault.IsActive && CheckEngineIsActive(engineId))
			{
                var faultKey = faultService.GetFaultKey(fault);
                if (!faultService.CheckFaultIgnored(faultKey, engineId))
                {
                    DependencyService.Get<IBuzz>().BuzzPhone();

                    var title = AppResources.NewFault;

                    var body = string.Format(AppResources.NewFaultOnEngine, VesselViewMobile.Core.Engine.Helpers.EngineHelper.GetEngineNameById(engineId));

                    notificationService.SendNotification(title, body, (NotificationId)FaultHelper.GetFaultEngineIdByPosition(fault.Position));
                }
			}
		}

        /// <summary>
        /// Any string other than DISCONNECTED sets the indicator to Connected. On disconnect the
        /// indicator always changes, but the popup alert appears only when the device service's
        /// ShowDisconnectAlert is set. Both paths log a metric tagged with whether the user was
        /// alerted.
        /// </summary>
        private void UpdateBLEStatus(string bleStatus)
        {
            var bleController = DependencyService.Get<IBLEDeviceService>();
            if (bleStatus == "DISCONNECTED")
            {
                StatusIndicator = BLEStatusIndicator.Disconnected;
                if(bleController.ShowDisconnectAlert)
                {
                    SystemLog.Instance.Info("BLE DISCONNECTED! USER ALERTED!");
                    SendDisconnectAlert();
                    MetricsManager.TrackEvent(eEventCategory.ModuleConnection, "Module Disconnected", new Dictionary<string, string> { { "UserAlerted", "true" } });
                }
                else // If we are here, the user likely initiated the disconnect via settings > bluetooth rescan button.
                {
                    SystemLog.Instance.Info("BLE DISCONNECTED! Disconnect likely initiated by the user.");
                    MetricsManager.TrackEvent(eEventCategory.ModuleConnection, "Module Disconnected", new Dictionary<string, string> { { "UserAlerted", "false" } });
                }
            }
            else
            {
                StatusIndicator = BLEStatusIndicator.Connected;
            }
        }

        /// <summary>
        /// An open connection page is removed, together with every other popup, before the
        /// disconnect alert is pushed. If popping fails, the error is logged and the alert is still
        /// shown. The CONNECTED case in OnBleStateChanged looks for this ModalDisconnectedPage to
        /// clear it.
        /// </summary>
        private void SendDisconnectAlert()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(PopupNavigation.Instance.PopupStack.Any(x => x is CommunicationPage))
                {
                    try
                    {
                        // Pop pages
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                    }
                    catch (Exception sysError)
                    {
                        SystemLog.Instance.Error("MainNavigationPageViewModel.SendDisconnectAlert - Error removing popup windows. msg:" + sysError.Message);
                    }
                }


                await PopupNavigation.Instance.PushAsync(new ModalDisconnectedPage(AppResources.BLEDisconnected, AppResources.DisconnectedFromModule, AppResources.OK, null, false), true);
            });
        }

        #region ENGINE MAINTENANCE MANAGEMENT
        private void ListenForMaintenance()
        {
            // Added once from the constructor, not again on each fault-service start as
            // ListenForFaults is.
            MessagingCenter.Subscribe<IEngineService, int>(this, EngineConstants.ENGINE_MAINTENANCE_DUE, OnMaintenanceDue);
        }

        /// <summary>
        /// The timestamp is stored even when SendMaintenanceAlert later drops the alert for an
        /// inactive engine. Example for engine 2: a due message at minute 0 alerts and stores that
        /// time; one at minute 5 is skipped; one at minute 11 is more than 10 minutes later and
        /// alerts again.
        /// </summary>
        private void OnMaintenanceDue(IEngineService engineService, int i)
        {
            if ((!_previouslyNotifiedMaintenance.ContainsKey(i)) ||
                (DateTime.Now - _previouslyNotifiedMaintenance[i] > TimeSpan.FromMinutes(10)))
            {
                SendMaintenanceAlert(i);
                _previouslyNotifiedMaintenance[i] = DateTime.Now;
            }
        }

        /// <summary>
        /// Nothing happens for an inactive engine. Otherwise the phone buzzes at once, then a
        /// two-second info toast is shown on the main thread. When Notify returns true, any earlier
        /// maintenance page is disposed and a new one bound to this engine's MaintenanceViewModel
        /// is pushed.
        /// </summary>
        private async void SendMaintenanceAlert(int engine)
        {
            if (CheckEngineIsActive(engine))
            {
                var notificator = DependencyService.Get<IToastNotificator>();
                DependencyService.Get<IBuzz>().BuzzPhone();
                
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var result = await notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, AppResources.EngineMaintenance, 
                                                                string.Format(AppResources.MaintenanceDueOnEngine, VesselViewMobile.Core.Engine.Helpers.EngineHelper.GetEngineNameById(engine)), TimeSpan.FromSeconds(2), null, true);
                    if (result)
                    {
                        if (_maintenanceView != null)
                        {
                            _maintenanceView.Dispose();
                        }
                        _maintenanceView = new MaintenanceView();
                        _maintenanceView.BindingContext = new MaintenanceViewModel(engine);

                        await Application.Current.MainPage.Navigation.PushAsync(_maintenanceView);
                    }
                });
            }
        }
        #endregion
    }
}
