/*
 * View model behind the run-history page. It keeps an observable list of per-RPM performance rows,
 * the live RPM bucket and engine hours, and a Bluetooth connection indicator. Page_Appearing loads
 * rows from IPerformanceDataService and subscribes to performance, idle-RPM and BLE state
 * messages, and Page_Disappearing unsubscribes. The message handlers update rows in place, append
 * new RPM buckets, or reload and clear rows on connect and disconnect. Commands reset the
 * histogram, build a PDF report behind a busy popup, and open the module list after an Android
 * location permission check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Performance;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Reports;
using VesselViewMobile.Core.Reports.Helpers;
using Xamarin.Forms;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.UI.Features.Module;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.UI.ViewModels;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms.Internals;

namespace VesselViewMobile.UI.Features.Performance
{
    public class RunHistoryViewModel : BaseViewModel
    {
        private IProfileService _profileService;
        private IPerformanceDataService _performanceDataService;

        private PropertyWatchingObservableCollection<PerformanceData> _data;
        private string _selectedSeries;
        private string _currentRpmBucket;
        private bool _isIdleRpm;
        private string _totalEngHours;
        /// <summary>
        /// Replacing the collection raises change notices for Data and also for the
        /// OfflineViewNoData and HasData bindings.
        /// </summary>
        public PropertyWatchingObservableCollection<PerformanceData> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                OnPropertyChanged("Data");
                OnPropertyChanged("OfflineViewNoData");
                OnPropertyChanged("HasData");
            }
        }

        /// <summary>
        /// Setting a series also notifies CurrentUOM, so any unit label bound to it refreshes.
        /// </summary>
        public string SelectedSeries
        {
            get
            {
                return _selectedSeries;
            }
            set
            {
                _selectedSeries = value;
                OnPropertyChanged("SelectedSeries");
                OnPropertyChanged("CurrentUOM");
            }
        }

        /// <summary>
        /// Setting the bucket also notifies CurrentRpmColor so the bucket text and its colour
        /// refresh together.
        /// </summary>
        public string CurrentRpmBucket
        {
            get
            {
                return _currentRpmBucket;
            }
            set
            {
                _currentRpmBucket = value;
                OnPropertyChanged("CurrentRpmBucket");
                OnPropertyChanged("CurrentRpmColor");
            }
        }

        /// <summary>
        /// Only a real change notifies, and it notifies CurrentRpmColor alone, since the view reads
        /// the flag through that colour.
        /// </summary>
        public bool IsIdleRpm
        {
            get
            {
                return _isIdleRpm;
            }
            set
            {
                if (_isIdleRpm != value)
                {
                    _isIdleRpm = value;
                    OnPropertyChanged("CurrentRpmColor");

                }
            }
        }
        /// <summary>
        /// Yellow while the RPM is flagged idle, white otherwise.
        /// </summary>
        public Color CurrentRpmColor
        {
            get
            {
                return IsIdleRpm ? Color.Yellow : Color.White;
            }
        }

        /// <summary>
        /// Delegates to BarChartHelper; the page calls this to label each tab button by its
        /// ClassId.
        /// </summary>
        public string GetCurrentUOM(string series)
        {
            string currentUOM = BarChartHelper.GetCurrentUOM(series);

            return currentUOM;
        }

        #region Properties:

        private BLEStatusIndicator _statusIndicator = BLEStatusIndicator.Disconnected;
        public BLEStatusIndicator StatusIndicator
        {
            get
            {
                return _statusIndicator;
            }
            set
            {
                if (value != _statusIndicator)
                {
                    _statusIndicator = value;
                    OnPropertyChanged("StatusIndicator");
                }
            }
        }


        /// <summary>
        /// Reads the BLE service's connection state on every get and has no backing field, so
        /// GetPerformanceData raises its change notice explicitly after reloading.
        /// </summary>
        public bool OfflineView
        {
            get { return !DependencyService.Get<IBLEService>().IsModuleConnected; }
        }


        /// <summary>
        /// True only when no module is connected and no profile is current; in that case
        /// Page_Appearing skips loading rows.
        /// </summary>
        public bool OfflineViewNoData
        {
            get
            {
                return OfflineView && _profileService.Current == null;
            }
        }
        #endregion

        public string TotalEngineHours
        {
            get
            {
                return _totalEngHours;
            }
            set
            {
                _totalEngHours = value;
                OnPropertyChanged("TotalEngineHours");
            }
        }

        #region ICommand:
        public ICommand SelectSeriesCommand { get; private set; }
        public ICommand ResetHistogramCommand { get; private set; }
        public ICommand SaveHistogramCommand { get; private set; }
        public ICommand WirelessTapCommand { get; private set; }
        #endregion

        /// <summary>
        /// Both services are resolved through DependencyService and must be registered before the
        /// view model is built.
        /// </summary>
        public RunHistoryViewModel()
        {
            _profileService = DependencyService.Get<IProfileService>();
            _performanceDataService = DependencyService.Get<IPerformanceDataService>();

            _data = new PropertyWatchingObservableCollection<PerformanceData>();

            ResetHistogramCommand = new Command(ResetHistogramExecuted);
            SaveHistogramCommand = new Command(SaveHistogramExecuted);
            WirelessTapCommand = new Command(OnWirelessTapExecuted);

            // Sets the indicator from the connection state at construction, and Page_Appearing
            // refreshes it each time the page is shown.
            SetStatusIndicator();
        }

        private void SetStatusIndicator()
        {
            if (DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                StatusIndicator = BLEStatusIndicator.Connected;
            }
            else
            {
                StatusIndicator = BLEStatusIndicator.Disconnected;
            }
        }


        /// <summary>
        /// The tap lock stops repeated taps from opening the module list more than once; both paths
        /// that return after taking it release it again.
        /// </summary>
        private async void OnWirelessTapExecuted()
        {

            if (this.AcquireTapLock() == false)
            {
                return;
            }

            // Android needs granted Location permission before moving on: the status is checked,
            // requested only if not granted, and checked again.
            if (Device.RuntimePlatform == Device.Android)
            {
                var permissionResults = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                if (permissionResults != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // RequestPermissionsAsync returns results keyed by permission, and only the
                    // Location entry is read.
                    permissionResults = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location))[Permission.Location];
                }

                if (permissionResults != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // Shows an alert whose settings button opens the app settings, then logs the
                    // refusal and returns without navigating.
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                            AppResources.Location,
                            AppResources.PermissionDenied,
                            AppResources.Settings,
                            () => { CrossPermissions.Current.OpenAppSettings(); }, AppResources.OK, null), true);

                    SystemLog.Instance.Info(
                        "PERMISSION DENIED! User has denied Location permission. MainNavigationPageViewModel.OnWirelessTapExecuted");

                    this.ReleaseTapLock();
                    return;
                }
            }

            // The module list page is constructed on a background thread through Task.Run, then
            // pushed onto the main page's navigation stack.
            var moduleManager = await Task.Run(() => new ConnectedModulesListPage());
            await Application.Current.MainPage.Navigation.PushAsync(moduleManager);

            this.ReleaseTapLock();
        }

        /// <summary>
        /// A report is built only if the service returns a list with at least one row whose GPH is
        /// above zero. Otherwise, including a null list, a "no data" alert is shown, logged and
        /// tracked.
        /// </summary>
        public async void SaveHistogramExecuted(object obj = null)
        {
            List<PerformanceData> perfData = _performanceDataService.GetPerformanceData();

            if (perfData != null)
            {
                bool anyGPH = perfData.Any(x => x.GPH > 0);

                if (anyGPH)
                {
                    // A grey half-transparent popup with a running spinner covers the screen while
                    // the report is generated, and tapping outside it does not close it.
                    await PopupNavigation.Instance.PushAsync(new PopupPage
                    {
                        BackgroundColor = Color.Gray.MultiplyAlpha(0.5),
                        Content = new ActivityIndicator
                        {
                            IsRunning = true,
                            Color = Color.White
                        },
                        CloseWhenBackgroundIsClicked = false
                    }, true);

                    var fileName = await DependencyService.Get<IReportService>().GenerateReport(perfData);

                    // The busy popup is popped before the result is checked, so it also closes
                    // when no file name comes back.
                    await PopupNavigation.Instance.PopAsync(true);

                    // A null file name skips both tracking and opening the PDF.
                    if (fileName != null)
                    {
                        MetricsManager.TrackEvent(eEventCategory.Report, "Performance Report Page");
                        _performanceDataService?.OpenPdf(fileName);
                    }

                    return;
                }
            }

            string msg = AppResources.NoPerformanceDataForSeries;

            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                AppResources.MyPerformanceReport,
                msg,
                AppResources.OK, null, false), true);

            SystemLog.Instance.Info("No data for Performance report");

            MetricsManager.TrackEvent(eEventCategory.Report, "Performance Report Page");

            this.ReleaseTapLock();
        }


        /// <summary>
        /// Builds a prompt to edit the current profile. When a module is connected, the dismiss
        /// button becomes Disconnect and the action disconnects before pushing BoatProfilePage;
        /// otherwise it pushes the page directly.
        /// </summary>
        private async Task OnEditExecuted()
        {
            var isConnected = DependencyService.Get<IBLEService>().IsModuleConnected;
            var currentProfile = DependencyService.Get<IProfileService>().Current;

            var message = $"Edit profile to set Hull ID ";

            var disConnect = false;
            var dismissButton = AppResources.OK;
            var popupTitle = AppResources.MyPerformanceReport;

            if (isConnected)
            {
                disConnect = true;
                message += $"{AppResources.YouMustDisconnectInOrderToEditThisProfile}";
                dismissButton = AppResources.Disconnect;
            }

            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                popupTitle,
                message,
                dismissButton,
                async () =>
                {
                    SystemLog.Instance.Info("BoatProfileListView.OnItemSelected : Disconnect from module before editing the currently connected profile.");

                    if (disConnect == true)
                    {
                        await DependencyService.Get<IBLEService>().Disconnect(false, true);
                    }

                    var info = new BoatProfilePage(currentProfile);
                    await Application.Current.MainPage.Navigation.PushAsync(info);
                },
                AppResources.Cancel,
                () => { }), true);
        }

        /// <summary>
        /// Asks for Yes/No confirmation first, and any exception from the dialog or the reset is
        /// logged rather than escaping the async void handler.
        /// </summary>
        private async void ResetHistogramExecuted(object obj)
        {
            try
            {
                string message = "Resetting will clear historical data. Do you want to Reset Histogram?";

                var answer = await Application.Current.MainPage.DisplayAlert("Reset Histogram", message, "Yes", "No");

                if (answer)
                {
                    ResetAverages();
                    MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Performance Histogram Data Reset" } });
                }
            }
            catch(Exception ex)
            {
                SystemLog.Instance.Error("PerformanceDataService.ResetHistogramAverages msg: " + ex.Message);
            }
        }

        /// <summary>
        /// Handlers are unsubscribed during the reset and reload so none of them changes Data in
        /// between, then subscribed again.
        /// </summary>
        private void ResetAverages()
        {
            UnSubscribeMessages();
            _performanceDataService.ResetAverages();
            GetPerformanceData();
            SubscribeToMessages();
        }

        /// <summary>
        /// Refreshes the indicator, loads rows unless offline with no profile, then subscribes;
        /// Page_Disappearing removes the subscriptions.
        /// </summary>
        public void Page_Appearing()
        {
            SetStatusIndicator();

            if (OfflineViewNoData == false)
            {
                GetPerformanceData();
            }

            SubscribeToMessages();
        }
        /// <summary>
        /// Clears and refills the same collection instead of replacing it, so bindings keep one
        /// instance. The loop expects the service to return a non-null list.
        /// </summary>
        private void GetPerformanceData()
        {
            Data.Clear();

            var data = _performanceDataService.GetPerformanceData();

            foreach (var item in data)
            {
                Data.Add(item);
            }
            OnPropertyChanged("OfflineViewNoData");
            OnPropertyChanged("OfflineView");
        }
        /// <summary>
        /// Also updates the header values and clears the idle flag. A row with the same Rpm bucket
        /// has its GPH, MPH, MPG and run time copied onto it, so the existing item raises its own
        /// changes; an unknown bucket is appended. Example: if Rpm 3000 is listed, that row is
        /// updated, while Rpm 3500 not yet listed adds newData itself.
        /// </summary>
        private void UpdatePerformanceData(PerformanceData newData)
        {
            var index = -1;
            // "F2" formats engine hours with two decimals, so 12.345 shows as 12.35.
            TotalEngineHours = newData.EngineRunTime.ToString("F2");
            CurrentRpmBucket = newData.Rpm.ToString();

            if (IsIdleRpm == true)
            {
                IsIdleRpm = false;
            }
            var performance = Data.FirstOrDefault(p => p.Rpm == newData.Rpm);

            if (performance != null)
            {
                index = Data.IndexOf(performance);

                if (index >= 0)
                {
                    Data[index].GPH = newData.GPH; // gal per hour
                    Data[index].MPH = newData.MPH; // miles per hour
                    Data[index].MPG = newData.MPG; // miles per gallon
                    Data[index].EngineRunTime = newData.EngineRunTime; //hours
                }
            }
            else
            {
                Data.Add(newData);
            }
        }

        /// <summary>
        /// Runs on the main thread because it changes bound properties. The flag is reset, then set
        /// again when RPM is below 1250 or above 6750. Example: 800 and 7000 give yellow, while
        /// 3000 gives white.
        /// </summary>
        private void UpdateRpm(EngineData payload)
        {
            // Update performance diagnostics screen.
            Device.BeginInvokeOnMainThread(() =>
            {
                CurrentRpmBucket = payload.RPM.ToString();
                TotalEngineHours = payload.EngineRunTime.ToString("F2");
                IsIdleRpm = false;
                if (payload.RPM < 1250d || payload.RPM > 6750d)
                {
                    IsIdleRpm = true;
                }

            });
        }

        /// <summary>
        /// Subscriptions are keyed by this instance, so UnSubscribeMessages must repeat each sender
        /// type, payload type and message name to remove them.
        /// </summary>
        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<IPerformanceDataService, PerformanceData>(this, PerformanceDataConstants.NEW_PERFORMANCE_DATA_ALERT, (sender, payload) =>
            {
                UpdatePerformanceData(payload);
            });
            MessagingCenter.Subscribe<IPerformanceDataService, EngineData>(this, PerformanceDataConstants.RPM_IDLE_ALERT, (sender, payload) =>
            {
                UpdateRpm(payload);
            });
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                OnBleStateChanged(arg);
            });
        }

        private void UnSubscribeMessages()
        {
            MessagingCenter.Unsubscribe<IPerformanceDataService, PerformanceData>(this, PerformanceDataConstants.NEW_PERFORMANCE_DATA_ALERT);
            MessagingCenter.Unsubscribe<IPerformanceDataService, EngineData>(this, PerformanceDataConstants.RPM_IDLE_ALERT);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
        }

        /// <summary>
        /// Only the exact strings "CONNECTED" and "DISCONNECTED" act, and any other state is
        /// ignored. Connecting reloads rows, while disconnecting empties the list.
        /// </summary>
        private void OnBleStateChanged(string state)
        {
            if (state == "CONNECTED")
            {
                StatusIndicator = BLEStatusIndicator.Connected;

                GetPerformanceData();
            }
            else if (state == "DISCONNECTED")
            {
                StatusIndicator = BLEStatusIndicator.Disconnected;
                Data.Clear();
            }
        }
        /// <summary>
        /// Drops all three subscriptions so hidden pages stop receiving performance and BLE
        /// updates.
        /// </summary>
        public void Page_Disappearing()
        {
            UnSubscribeMessages();
        }
    }
}
