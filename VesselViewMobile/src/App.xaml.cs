/*
 * Acts as the application object for a Xamarin.Forms app. The static constructor runs a one-time
 * storage migration through the repository helper, saves any failure as properties, sets the Flurl
 * client factory and attaches App Center crash handlers. The instance constructor applies the
 * device culture and builds the navigation root. OnStart starts App Center, surfaces a saved
 * migration error, checks for updates and subscribes to MessagingCenter messages; those messages
 * set the `_connectOnResume` and `_syncOnResume` flags or rebuild the main page. OnResume reads
 * those flags to decide on reconnecting, resyncing and rebuilding. The static push handler reads a
 * notification's custom data, then shows a popup or navigates directly, and sends a read receipt
 * through the cloud service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl.Http.Configuration;
using GenericDataAccess;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Cloud.Models.V1.Models.Updates.Responses;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Flurl;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Reports;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.AppCenter;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.AIS;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.UI.Features.Faults;
using VesselViewMobile.UI.Features.Performance;
using VesselViewMobile.UI.Features.PreferredDealer;
using VesselViewMobile.UI.Features.Settings;
using VesselViewMobile.UI.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using ShouldProcessErrorReportCallback = Microsoft.AppCenter.Crashes.ShouldProcessErrorReportCallback;

namespace VesselViewMobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Tag passed to every AppCenterLog.Info call in this class.
        /// </summary>
        private const string AppName = "VesselView Mobile";

        /// <summary>
        /// Resolved once in the constructor. CheckForUpdates, OnAuthUpdate and OnNewLocation all
        /// dereference it, so it must be set before OnStart runs.
        /// </summary>
        private ICloudService _cloud;
        /// <summary>
        /// Set by the "ApplicationSentToBackground" message. OnResume sends
        /// "ShouldStartEasyConnect" whenever it is true.
        /// </summary>
        private bool _connectOnResume;
        /// <summary>
        /// True after a RESET_SYNC_TIMER message and false after a vessel or full sync completes.
        /// OnResume passes it to SyncOnAppStateChange.
        /// </summary>
        private bool _syncOnResume;
        /// <summary>
        /// Snapshot of the 24-hour setting taken in OnStart. OnResume compares it with
        /// `_onResumeTimeFormat` to detect a change made while the app was away.
        /// </summary>
        private bool _onStartTimeFormat;
        private bool _onResumeTimeFormat;
        /// <summary>
        /// View model of the current root page. It is kept so its message subscriptions can be
        /// removed before the page is replaced.
        /// </summary>
        private MainNavigationPageViewModel _mainNavigationPageViewModel;

        /// <summary>
        /// Runs once, before the first use of App, so the storage migration finishes before any
        /// page or service reads data through the repository helper.
        /// </summary>
        static App()
        {
            // Any exception from copying, deleting, migrating or compacting lands in the catch
            // below. It is saved as properties rather than rethrown, and CheckRealmMigrationError
            // reports it later from OnStart.
            try
            {
                // Runs before the flag checks below, which read their properties through the same
                // helper.
                DependencyService.Get<IRepositoryHelper>().CopyOldEncryptedPropertiesRealm();

                // An empty "MigratedToNewEncrypted" means the newest copy has not happened yet.
                // "MigratedToEncrypted" then picks the source: if it is empty, the oldest stores
                // are migrated and copied to encrypted realms; otherwise the older encrypted
                // realms are migrated and copied to the new encrypted ones. If the newest flag is
                // already set, only the old stores are deleted.
                if (string.IsNullOrEmpty(DependencyService.Get<IRepositoryHelper>().GetProperty("MigratedToNewEncrypted")))
                {
                    if (string.IsNullOrEmpty(DependencyService.Get<IRepositoryHelper>().GetProperty("MigratedToEncrypted")))
                    {
                        // The forced migration of the source runs before the copy, so the copy
                        // reads a store already brought up to date.
                        DependencyService.Get<IRepositoryHelper>().ForceOldMigration();
                        DependencyService.Get<IRepositoryHelper>().CopyToEncryptedRealms();
                    }
                    else
                    {
                        DependencyService.Get<IRepositoryHelper>().ForceOldEncryptedMigration();
                        DependencyService.Get<IRepositoryHelper>().CopyToNewEncryptedRealms();
                    }
                    // Reaching this point means copying succeeded, so any error saved by an
                    // earlier launch is cleared.
                    ClearRealmMigrationError();
                }
                else
                {
                    DependencyService.Get<IRepositoryHelper>().DeleteOldRealms();
                    DependencyService.Get<IRepositoryHelper>().DeleteOldEncryptedRealms();
                    ClearRealmMigrationError();
                }

                // Runs on every launch, after whichever branch was taken. A failure here is also
                // caught and saved as a migration error.
                DependencyService.Get<IRepositoryHelper>().ForceMigration();

                DependencyService.Get<IRepositoryHelper>().Compact();

            }
            catch (Exception e)
            {
                // Both values are stored as strings. CheckRealmMigrationError only tests that
                // "RealmMigrationError" is non-empty, so the "true" text itself is never parsed.
                DependencyService.Get<IRepositoryHelper>().SetProperty("RealmMigrationError", "true");
                DependencyService.Get<IRepositoryHelper>().SetProperty("RealmMigrationErrorMessage", e.Message.ToString());
            }

            // Everything from here on is outside the try, so it runs even when migration failed.
            var mandatoryUpdate = DependencyService.Get<IRepositoryHelper>().GetProperty("MandatoryUpdate");
            // Global Flurl setting: every Flurl request made after this uses the HttpClientFactory
            // from Core.Flurl.
            FlurlHttp.Configure(settings =>
            {
                settings.HttpClientFactory = new HttpClientFactory();
            });
            // The default "false" is written only when the property is missing, so a "true" saved
            // by CheckForUpdates survives later launches.
            if (string.IsNullOrEmpty(mandatoryUpdate))
            {
                DependencyService.Get<IRepositoryHelper>().SetProperty("MandatoryUpdate", "false");
            }

            // The handlers are attached here, before AppCenter.Start runs in OnStart, so they
            // receive events for reports sent at startup.
            if (!AppCenter.Configured)
            {
                Crashes.SendingErrorReport += SendingErrorReportHandler;
                Crashes.SentErrorReport += SentErrorReportHandler;
                Crashes.FailedToSendErrorReport += FailedToSendErrorReportHandler;
                Crashes.GetErrorAttachments += GetErrorAttachments;
            }
        }

        /// <summary>
        /// Removes both properties, so the next CheckRealmMigrationError call finds an empty flag
        /// and does nothing.
        /// </summary>
        private static void ClearRealmMigrationError()
        {
            DependencyService.Get<IRepositoryHelper>().RemoveProperty("RealmMigrationError");
            DependencyService.Get<IRepositoryHelper>().RemoveProperty("RealmMigrationErrorMessage");
        }

        /// <summary>
        /// Only read by the constructor, which publishes it in Application.Properties under
        /// "ShowLegal" for other code to read.
        /// </summary>
        private bool _showLegal = true;

        public App()
        {
            // Field initializers run before the constructor body, so `_showLegal` already holds
            // true here.
            Current.Properties["ShowLegal"] = _showLegal;

            // XamSvg loads its SVG resources from this assembly. The loop only writes each
            // embedded resource name to debug output.
            var assembly = typeof(App).GetTypeInfo().Assembly;
            XamSvg.Shared.Config.ResourceAssembly = assembly;
            foreach (var res in assembly.GetManifestResourceNames())
            {
                System.Diagnostics.Debug.WriteLine("res: {0}", res);
            }

            // Only iOS and Android apply the device culture. AppResources.Culture controls resx
            // lookups, and SetLocale passes the same culture to the platform.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
                SystemLog.Instance.Info("User Language and Region: " + ci);
            }

            // The XAML must be loaded before MainPage is assigned in CreateMainPage.
            InitializeComponent();
            _cloud = DependencyService.Get<ICloudService>();
            // With false, CreateMainPage reaches no await, so it completes synchronously and
            // MainPage is set before the constructor returns.
            CreateMainPage(false);

            // Passes the id of the thread building App, the UI thread at startup, to the Realm
            // thread helper.
            RealmDAL.RealmThreadHelper.Initialize(Environment.CurrentManagedThreadId);
        }

        /// <summary>
        /// Rebuilds the root page. With resetLocale true (sent by the "LanguageUpdated" message) it
        /// first re-applies the culture, disconnects a connected BLE module and unsubscribes the
        /// old view model. A new view model is then created and wrapped in a NavigationPage with a
        /// black bar and white text.
        /// </summary>
        private async Task CreateMainPage(bool resetLocale)
        {
            if (resetLocale)
            {
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                {
                    var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                    AppResources.Culture = ci;
                    DependencyService.Get<ILocalize>().SetLocale(ci);
                    SystemLog.Instance.Info("User Language and Region has changed: " + ci);
                }

                var bleService = DependencyService.Get<IBLEService>();
                if (bleService.IsModuleConnected)
                {
                    // Awaited so the module is disconnected before the new page and view model are
                    // built.
                    await bleService.Disconnect(false, true);
                }

                // The null-conditional covers a call made before any view model exists.
                _mainNavigationPageViewModel?.UnsubscribeFromMessages();
            }

            _mainNavigationPageViewModel = new MainNavigationPageViewModel();
            MainPage = new NavigationPage(new MainNavigationPage(_mainNavigationPageViewModel))
            {
                BackgroundColor = Color.Black,
                BarBackgroundColor = Color.Black,
                BarTextColor = Color.White,
            };
        }

        /// <summary>
        /// Steps run in order. The crash callbacks are assigned before AppCenter.Start, and the
        /// migration check runs before the update check. If the migration check throws, the update
        /// check and every subscription below are skipped for this launch.
        /// </summary>
        protected override async void OnStart()
        {
            SystemLog.Instance.Info("Application OnStart Executed.");

            // Baseline for the time-format comparison made in OnResume.
            _onStartTimeFormat = DependencyService.Get<ISystemSetting>().CheckIs24TimeFormat();
            PhoneStatus.ApplicationState = AppState.Active;

            AppCenter.LogLevel = LogLevel.Verbose;
            Crashes.ShouldProcessErrorReport = ShouldProcess;
            Crashes.ShouldAwaitUserConfirmation = ConfirmationHandler;
            // Starts App Center with a per-platform key string and enables the Analytics and
            // Crashes modules.
            AppCenter.Start("android=<android-app-secret>;" +
                               "ios=<ios-app-secret>",
                typeof(Analytics), typeof(Crashes));
            await AppCenter.GetInstallIdAsync();
            // The continuations below only write to the App Center log and never affect the rest
            // of OnStart.
            await AppCenter.GetInstallIdAsync().ContinueWith(installId =>
            {
                AppCenterLog.Info(AppName, "AppCenter.InstallId=" + installId.Result);
            });
            await Crashes.HasCrashedInLastSessionAsync().ContinueWith(hasCrashed =>
            {
                AppCenterLog.Info(AppName, "Crashes.HasCrashedInLastSession=" + hasCrashed.Result);
            });
            await Crashes.GetLastSessionCrashReportAsync().ContinueWith(report =>
            {
                // The report is null when the last session did not crash, hence the
                // null-conditional.
                AppCenterLog.Info(AppName, "Crashes.LastSessionCrashReport.Exception=" + report.Result?.Exception);
            });

            MetricsManager.TrackEvent(eEventCategory.Application, "Application Start");

            // When a saved migration error exists, this shows an alert and then throws, ending
            // OnStart at this point.
            await CheckRealmMigrationError();

            await CheckForUpdates();
            

            // OnNewLocation unsubscribes on the first location, so each subscription produces a
            // single SendApplicationStart call. OnResume subscribes again.
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, async (sender, arg) =>
            {
                await OnNewLocation();
            });

            // A language change rebuilds the whole page tree with the locale reset.
            MessagingCenter.Subscribe<UserSettings, string>(this, "LanguageUpdated", async (sender, arg) =>
            {
                await CreateMainPage(true);
            });

            // The bool argument tells whether the user is now authenticated.
            MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate", async (sender, arg) =>
            {
                await OnAuthUpdate(arg);
            });

            // Either completion message clears the resync flag. RESET_SYNC_TIMER below sets it
            // again.
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.VESSEL_SYNC_COMPLETE, sender => { _syncOnResume = false; });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_COMPLETE, sender => { _syncOnResume = false; });

            MessagingCenter.Subscribe<ICloudService>(this, SyncConstants.RESET_SYNC_TIMER, sender => { _syncOnResume = true; });

            // The sender type is ContentPage, matching senders that post with a page instance.
            MessagingCenter.Subscribe<ContentPage>(this, "ApplicationSentToBackground", (sender) =>
            {
                _connectOnResume = true;
            });

        }

        /// <summary>
        /// Reads the saved flag. When set, it builds an exception from the saved message before
        /// clearing the properties, warns the user, clears the properties so the alert does not
        /// repeat on the next launch, and then throws the exception to OnStart.
        /// </summary>
        private async Task CheckRealmMigrationError()
        {
            var migrateError = DependencyService.Get<IRepositoryHelper>().GetProperty("RealmMigrationError");
            if (!string.IsNullOrEmpty(migrateError))
            {
                var error = DependencyService.Get<IRepositoryHelper>().GetProperty("RealmMigrationErrorMessage");
                var exception = new Exception(error);

                await MainPage.DisplayAlert("Warning!", "A critical error was detected in your application data. If problem persists, please try uninstalling, reinstalling the application and then clearing application data.", "OK");

                ClearRealmMigrationError();

                throw exception;
            }
        }

        /// <summary>
        /// A null response returns without changes. An available mandatory update saves "true",
        /// sends SET_DEAD_END_PAGE, closes popups and prompts. An optional update saves "false",
        /// prompts and tracks the answer. When no update is available, "MandatoryUpdate" is left as
        /// it was.
        /// </summary>
        private async Task CheckForUpdates()
        {
            var response = await _cloud.CheckForUpdates();

            if (response == null)
            {
                return;
            }

            if (response.IsUpdateAvailable)
            {
                if (response.IsMandatory)
                {
                    DependencyService.Get<IRepositoryHelper>().SetProperty("MandatoryUpdate", "true");
                    // The throwaway ContentPage serves only as the sender, because subscribers are
                    // keyed on the ContentPage type.
                    MessagingCenter.Send(new ContentPage(), "SET_DEAD_END_PAGE");

                    // A failure while closing popups is only logged, so the update alert is still
                    // shown.
                    try
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAllAsync();
                        }
                    }
                    catch(Exception e)
                    {
                        SystemLog.Instance.Error($"App.xaml.cs.CheckForUpdates - Error removing popup windows. msg:" + e.Message);
                    }

                    MetricsManager.TrackEvent(eEventCategory.Application, "Alert Displayed", new Dictionary<string, string> {{"Message", AppResources.UpdateAvailable}});

                    // Declining here does nothing further. The dead-end page was already
                    // requested, and this branch does not track the answer.
                    if (await MainPage.DisplayAlert(AppResources.UpdateAvailable, AppResources.ThereIsAnUpdateAvailable, AppResources.UpdateNow, AppResources.Cancel))
                    {
                        OpenAppStoreUrl();
                    }
                }
                else
                {
                    DependencyService.Get<IRepositoryHelper>().SetProperty("MandatoryUpdate", "false");

                    MetricsManager.TrackEvent(eEventCategory.Application, "Alert Displayed", new Dictionary<string, string> {{"Message", AppResources.UpdateAvailable}});

                    if (await MainPage.DisplayAlert(AppResources.UpdateAvailable, AppResources.ThereIsAnUpdateAvailable, AppResources.UpdateNow, AppResources.Cancel))
                    {
                        MetricsManager.TrackEvent(eEventCategory.Application, "Alert Result", new Dictionary<string, string> {{"Message", AppResources.UpdateAvailable}, {"Result", "Accepted"}});

                        OpenAppStoreUrl();
                    }
                    else
                    {
                        MetricsManager.TrackEvent(eEventCategory.Application, "Alert Result", new Dictionary<string, string> {{"Message", AppResources.UpdateAvailable}, {"Result", "Cancelled"}});
                    }
                }
            }
        }

        /// <summary>
        /// Opens the store listing for the running platform. Any platform other than iOS gets the
        /// Android store link.
        /// </summary>
        private void OpenAppStoreUrl()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.OpenUri(new Uri("https://itunes.apple.com/us/app/vesselview-mobile/id1167532720?mt=8"));
            }
            else
            {
                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.fenvolix.VesselViewMobile"));
            }
        }

        /// <summary>
        /// Called at the end of OnResume. On Android it ends the PDF preview. If the top page is
        /// the run history page, found by its ToString text, its Page_Appearing is called to
        /// refresh it.
        /// </summary>
        private void DoPerformanceWork(bool sleep = false)
        {
            IReportService PdfService = DependencyService.Get<IReportService>();
            if (PdfService == null)
            {
                return;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                PdfService.OnPdfEndPreview(this, EventArgs.Empty);
            }

            // Last() on the navigation stack gives the page currently on top.
            var page = Current.MainPage.Navigation.NavigationStack.Last();
            if (page.ToString() == "VesselViewMobile.UI.Features.Performance.RunHistPage")
            {
                (page.BindingContext as RunHistoryViewModel).Page_Appearing();
            }
        }

        /// <summary>
        /// Marks the app as backgrounded in the shared PhoneStatus state and logs the event.
        /// </summary>
        protected override async void OnSleep()
        {
            MetricsManager.TrackEvent(eEventCategory.Application, "Application Sleep");

            SystemLog.Instance.Info("Application OnSleep Executed.");

            PhoneStatus.ApplicationState = AppState.Background;

            var locationService = DependencyService.Get<ILocationService>();
            _ = locationService.IsLocationStarted;
        }

        /// <summary>
        /// Order: rebuild if the time format changed, mark the app active, restart location,
        /// subscribe again for the location-triggered start report, reconnect if the app had been
        /// sent to background, sync, then refresh performance pages.
        /// </summary>
        protected override async void OnResume()
        {
            MetricsManager.TrackEvent(eEventCategory.Application, "Application Resume");

            SystemLog.Instance.Info("Application OnResume Executed.");

            _onResumeTimeFormat = DependencyService.Get<ISystemSetting>().CheckIs24TimeFormat();
            // Example: the app started in 12-hour mode (false) and the user switched to 24-hour
            // (true) while away. The values differ, so the page is rebuilt and true becomes the
            // new baseline, and the next resume does not rebuild again.
            if (_onStartTimeFormat != _onResumeTimeFormat)
            {
                // CreateMainPage(false) skips its own unsubscribe step, so the old view model is
                // unsubscribed here.
                _mainNavigationPageViewModel?.UnsubscribeFromMessages();
                await CreateMainPage(false);
                _onStartTimeFormat = _onResumeTimeFormat;
            }

            PhoneStatus.ApplicationState = AppState.Active;

            var locationService = DependencyService.Get<ILocationService>();

            // Restarts location with the last used settings only when it is not already running.
            if (!locationService.IsLocationStarted)
            {
                await locationService.StartLocationServiceWithLastSettings();
            }

            // Subscribing again makes the next location after resume send another
            // application-start report through OnNewLocation.
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, async (sender, arg) =>
            {
                await OnNewLocation();
            });

            if (_connectOnResume)
            {
                MessagingCenter.Send(new ContentPage(), "ShouldStartEasyConnect");
            }

            // Passes true when a RESET_SYNC_TIMER message arrived after the last sync completed.
            await DependencyService.Get<ISyncService>().SyncOnAppStateChange(_syncOnResume);

            DoPerformanceWork();
        }

        /// <summary>
        /// The current top page is captured before the push. If it was already a faults list, it is
        /// removed after the new one is pushed, so only one faults list stays in the stack. The new
        /// list shows the tapped engine.
        /// </summary>
        public async void GoToFaultPage(int engine)
        {
            MetricsManager.TrackEvent(eEventCategory.Application, "Notification Tapped", new Dictionary<string, string> {{"Type", "Fault"}});

            var currentPage = Current.MainPage.Navigation.NavigationStack.Last();

            await Current.MainPage.Navigation.PushAsync(new ActiveFaultsListPage(engine));

            if (currentPage.ToString() == "VesselViewMobile.UI.Features.Faults.ActiveFaultsListPage")
            {
                Current.MainPage.Navigation.RemovePage(currentPage);
            }
        }

        /// <summary>
        /// On login this resolves the concrete SyncService and runs either a full user sync (auto
        /// sync on) or a vessel-only sync. Device info with the install id is sent whether or not
        /// the user is authenticated.
        /// </summary>
        private async Task OnAuthUpdate(bool isAuth)
        {
            if (isAuth)
            {
                var cloud = DependencyService.Get<SyncService>();

                if (DependencyService.Get<IUserSettings>().IsAutoSyncEnabled)
                {
                    SystemLog.Instance.Info("Sync User Data on login initiated.");
                    await cloud.SyncUserData(true, false);
                }
                else
                {
                    await cloud.SyncVesselData();
                }
            }

            var installId = await AppCenter.GetInstallIdAsync();
            await _cloud.SendDeviceInfo(installId.ToString());
        }

        private async Task OnNewLocation()
        {
            // Unsubscribes before awaiting, so a second location arriving during the send does not
            // start another report.
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            await _cloud.SendApplicationStart();
        }

        /// <summary>
        /// Reads the notification's custom data, filling in defaults for missing keys. In the
        /// foreground it shows a popup whose buttons carry out the action and send the receipt.
        /// From the system tray it sends the receipt and acts directly.
        /// </summary>
        public static async void OnPushNotificationReceived(PushNotificationReceived e, bool fromForeground = true)
        {
            Action yesAction = null;
            Action noAction = null;

            var pushNotificationId = 0;
            var actionTaken = "Unknown";

            // A missing key gives a default pair with a null Value. int.TryParse fails on null, so
            // the id stays 0. Example: "42" gives 42, and an absent or non-numeric value gives 0.
            int.TryParse(e.CustomData.FirstOrDefault(x => x.Key == "pushNotificationId").Value, out pushNotificationId);

            var title = e.Title;
            var message = e.Message;

            // Missing keys default to "none" for action type and value, "" for campaign, "OK" and
            // "Cancel" for the buttons, and an empty token.
            var actionType = e.CustomData.ContainsKey("actionType") ? e.CustomData.FirstOrDefault(x => x.Key == "actionType").Value : "none";
            var actionValue = e.CustomData.ContainsKey("actionValue") ? e.CustomData.FirstOrDefault(x => x.Key == "actionValue").Value : "none";
            var campaign = e.CustomData.ContainsKey("campaign") ? e.CustomData.FirstOrDefault(x => x.Key == "campaign").Value : "";
            var okButtonText = e.CustomData.ContainsKey("okButtonText") ? e.CustomData.FirstOrDefault(x => x.Key == "okButtonText").Value : "OK";
            var cancelButtonText = e.CustomData.ContainsKey("cancelButtonText") ? e.CustomData.FirstOrDefault(x => x.Key == "cancelButtonText").Value : "Cancel";
            var token = e.CustomData.ContainsKey("token") ? e.CustomData.FirstOrDefault(x => x.Key == "token").Value : string.Empty;

            var installId = await AppCenter.GetInstallIdAsync();

            // Without an action, a foreground notification shows an OK-only popup and then sends
            // the "No Action Specified" receipt. A tray tap only sends the receipt.
            if (string.IsNullOrWhiteSpace(actionType) || actionType.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                actionTaken = "No Action Specified";

                if (fromForeground)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(title, message,
                            okButtonText));
                        SendPushReceipt(pushNotificationId, actionTaken, token);
                    });
                }
                else
                {
                    SendPushReceipt(pushNotificationId, actionTaken, token);
                }
            }
            else
            
            {
                if (fromForeground)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // yesAction starts as null, so the ?? always assigns the lambda. The
                        // lambda runs when the OK button is chosen: it performs the action, sets
                        // the description and awaits the receipt.
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(title, message,
                            okButtonText, yesAction ?? (yesAction = async () =>
                            {
                                var actionDescr = "Action Taken";
                                // A "url" action needs a non-empty value. A url type with an empty
                                // value keeps the generic "Action Taken" description and opens
                                // nothing.
                                if (actionType.Equals("url", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.IsNullOrEmpty(actionValue))
                                {
                                    actionDescr = "Url Action Taken";
                                    await Launcher.OpenAsync(actionValue);
                                }
                                else if (actionType.Equals("page", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    actionDescr = "Page Action Taken";

                                    // Page names map as follows: "dealer", "settings" and "ais"
                                    // push pages, while "history", "checklist" and "main" pick
                                    // carousel views 2, 3 and 0. Any other value, including the
                                    // "none" default, is reported as not recognized.
                                    if (actionValue.Equals("dealer", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        await OpenPreferredDealerPage();
                                    }
                                    else if (actionValue.Equals("settings", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        await OpenSettingsPage();
                                    }
                                    else if (actionValue.Equals("ais", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        await OpenAISPage();
                                    }
                                    else if (actionValue.Equals("history", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        await SetMainPage(2);
                                    }
                                    else if (actionValue.Equals("checklist", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        await SetMainPage(3);
                                    }
                                    else if (actionValue.Equals("main", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        await SetMainPage(0);
                                    }
                                    else
                                    {
                                        actionDescr = "Page Action Not Recognized";
                                    }
                                }

                                // A receipt needs both a non-zero id and a non-empty token.
                                // Otherwise only an analytics event is logged.
                                if (pushNotificationId != 0 && token != string.Empty)
                                {
                                    await DependencyService.Get<ICloudService>().PushReadReciept(pushNotificationId,
                                        actionDescr, token);
                                }
                                else
                                {
                                    Analytics.TrackEvent(
                                        "Failed to send push notification receipt, no pushNotificationId available");
                                }
                            }),
                            cancelButtonText, noAction ?? (noAction = () =>
                            {
                                // The cancel button sends the "Action Cancelled" receipt through
                                // the same id and token check.
                                SendPushReceipt(pushNotificationId, "Action Cancelled", token);
                            })));
                    });
                }
                else
                {
                    // The description is built before navigating. Example: a page action gives
                    // "System Tray Notification Tapped, Page Action Taken".
                    var actionDescr = "System Tray Notification Tapped";
                    if (actionType.Equals("url", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(actionValue))
                    {
                        actionDescr += ", Url Action Taken";
                    }
                    else if (actionType.Equals("page", StringComparison.InvariantCultureIgnoreCase))
                    {
                        actionDescr += ", Page Action Taken";
                    }

                    // Navigation happens only inside this check. Without an id and token, the tray
                    // tap logs an analytics event and opens nothing. The receipt is sent before
                    // navigating and is not awaited.
                    if (pushNotificationId != 0 && token != string.Empty)
                    {
                        DependencyService.Get<ICloudService>().PushReadReciept(pushNotificationId, actionDescr, token);

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (actionType.Equals("url", StringComparison.InvariantCultureIgnoreCase) &&
                                !string.IsNullOrEmpty(actionValue))
                            {
                                await Launcher.OpenAsync(actionValue);
                            }
                            else if (actionType.Equals("page", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (actionValue.Equals("dealer", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await OpenPreferredDealerPage();
                                }
                                else if (actionValue.Equals("settings", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await OpenSettingsPage();
                                }
                                else if (actionValue.Equals("ais", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await OpenAISPage();
                                }
                                else if (actionValue.Equals("history", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await SetMainPage(2);
                                }
                                else if (actionValue.Equals("checklist", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await SetMainPage(3);
                                }
                                else if (actionValue.Equals("main", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    await SetMainPage(0);
                                }
                                else
                                {
                                    actionDescr = "Page Action Not Recognized";
                                }
                            }
                        });
                    }
                    else
                    {
                        Analytics.TrackEvent(
                            "Failed to send push notification receipt, no pushNotificationId available");
                    }
                }
            }
        }

        /// <summary>
        /// Fire-and-forget helper with the same id and token check as the inline receipts.
        /// </summary>
        private static async void SendPushReceipt(int pushNotificationId, string actionTaken, string token)
        {
            if (pushNotificationId != 0 && token != string.Empty)
            {
                await DependencyService.Get<ICloudService>().PushReadReciept(pushNotificationId, actionTaken, token);
            }
            else
            {
                Analytics.TrackEvent("Failed to send push notification receipt, no pushNotificationId available");
            }
        }

        /// <summary>
        /// Pops to the root first so the dealer list sits directly on top of it.
        /// RedirectIfNoDealers is set on the view model before the page is built.
        /// </summary>
        private static async Task OpenPreferredDealerPage()
        {
            await Current.MainPage.Navigation.PopToRootAsync();

            var vm = new PreferredDealerListViewModel();
            vm.RedirectIfNoDealers = true;
            PreferredDealerListPage page = new PreferredDealerListPage(vm);
            await Current.MainPage.Navigation.PushAsync(page);
        }

        private static async Task OpenSettingsPage()
        {
            await Current.MainPage.Navigation.PopToRootAsync();

            SettingsPage page = new SettingsPage();
            await Current.MainPage.Navigation.PushAsync(page);
        }

        private static async Task OpenAISPage()
        {
            await Current.MainPage.Navigation.PopToRootAsync();

            AISPage page = new AISPage();
            await Current.MainPage.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Pops to the root, then asks the carousel to show the view whose MainViews value equals
        /// index. The sender is a new EngineMainNoConnectionViewModel typed as ICarouselViewModel,
        /// matching the subscribers' sender type.
        /// </summary>
        private static async Task SetMainPage(int index)
        {
            await Current.MainPage.Navigation.PopToRootAsync();

            MessagingCenter.Send<ICarouselViewModel, MainViews>(new EngineMainNoConnectionViewModel(), "SetCurrentView", (MainViews)index);
        }

        /// <summary>
        /// Logs the report's exception, or the Android thread name when no exception is present.
        /// </summary>
        static void SendingErrorReportHandler(object sender, SendingErrorReportEventArgs e)
        {
            AppCenterLog.Info(AppName, "Sending error report");
            var report = e.Report;

            // Access the exception from the error report.
            if (report.Exception != null)
            {
                AppCenterLog.Info(AppName, report.Exception.ToString());
            }
            else
            {
                if (report.AndroidDetails != null)
                {
                    AppCenterLog.Info(AppName, report.AndroidDetails.ThreadName);
                }
            }
        }

        /// <summary>
        /// Attaches the system log text from ICrashHelper to each crash report as a single text
        /// attachment with a null file name.
        /// </summary>
        private static IEnumerable<ErrorAttachmentLog> GetErrorAttachments(ErrorReport report)
        {
            var log = DependencyService.Get<ICrashHelper>().GetSystemLog();

            return new[] {
                ErrorAttachmentLog.AttachmentWithText(log, null)
            };
        }

        /// <summary>
        /// Logs the sent report's exception or a "No system exception" note, then the Android
        /// thread name when present.
        /// </summary>
        static void SentErrorReportHandler(object sender, SentErrorReportEventArgs e)
        {
            AppCenterLog.Info(AppName, "Sent error report");
            var report = e.Report;

            // Access the exception from the error report.
            if (report.Exception != null)
            {
                AppCenterLog.Info(AppName, report.Exception.ToString());
            }
            else
            {
                AppCenterLog.Info(AppName, "No system exception was found");
            }
            if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(AppName, report.AndroidDetails.ThreadName);
            }
        }

        /// <summary>
        /// Logs what the report holds, then notes whether the send failure carries its own
        /// exception; that exception is not logged.
        /// </summary>
        static void FailedToSendErrorReportHandler(object sender, FailedToSendErrorReportEventArgs e)
        {
            AppCenterLog.Info(AppName, "Failed to send error report");
            var report = e.Report;

            // Access the exception from the error report.
            if (report.Exception != null)
            {
                AppCenterLog.Info(AppName, report.Exception.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(AppName, report.AndroidDetails.ThreadName);
            }

            // There is an exception related to the failure itself.
            if (e.Exception != null)
            {
                AppCenterLog.Info(AppName, "There is an exception associated with the failure");
            }
        }

        /// <summary>
        /// Returns true for every report, so each one is processed. It only logs that the check
        /// ran.
        /// </summary>
        bool ShouldProcess(ErrorReport report)
        {
            AppCenterLog.Info(AppName, "Determining whether to process error report");

            return true;
        }

        /// <summary>
        /// Confirms with AlwaysSend before returning true, so reports are sent without prompting
        /// the user.
        /// </summary>
        bool ConfirmationHandler()
        {
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);
            return true;
        }

        /// <summary>
        /// Removes only the auth and language subscriptions. The location, sync and background
        /// subscriptions made in OnStart remain.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ICloudService, bool>(this, "CloudAuthUpdate");
            MessagingCenter.Unsubscribe<UserSettings, string>(this, "LanguageUpdated");
        }
    }
}
