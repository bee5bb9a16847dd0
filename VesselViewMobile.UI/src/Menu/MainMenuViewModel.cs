/*
 * Backs the app's side menu: it builds the list of menu entries, keeps the signed-in header text
 * in step with the cloud account, and runs the action behind each entry. The constructor resolves
 * the location, cloud and feedback services, subscribes to account, profile and sync messages, and
 * then builds the first state. The account message leads to SetAccountState; the profile and sync
 * messages lead to CheckProfiles followed by RefreshMenuItems, which replaces the whole MenuItems
 * collection. Almost every entry handler first sends CLOSE_MENU, then pushes a page, opens an
 * external address or hands off to another view model, and records a MenuNav metrics event.
 * HasProfiles and IsUserLoggedIn are the shared state that decides which entries GetMenuItems
 * includes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GenericDataAccess.Profile;
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.AIS;
using VesselViewMobile.UI.Features.About;
using VesselViewMobile.UI.Features.Faults;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.UI.Features.Menu;
using VesselViewMobile.UI.Features.Performance;
using VesselViewMobile.UI.Features.PreferredDealer;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.UI.Features.Settings;
using VesselViewMobile.UI.Features.UserProfile;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Menu
{
    /// <summary>
    /// Main Menu View Model class to connect page functionality to view model
    /// </summary>
    public class MainMenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Read for IsUserAuthenticated, UserProfile, UserProvider and AppVersion; the account
        /// handlers check IsUserAuthenticated at tap time rather than relying on the IsUserLoggedIn
        /// flag.
        /// </summary>
        private readonly ICloudService _cloud;
        private IFeedback _feedback;
        private bool _hasProfiles;
        /// <summary>
        /// Used only by the dealer locator, which starts it on demand if it is not already running.
        /// </summary>
        private readonly ILocationService _location;
        private bool _maintenanceVisible;
        /// <summary>
        /// Holds the command created once in the constructor; it is bound on its own and not
        /// rebuilt with the menu entries.
        /// </summary>
        private ICommand _mainwebtap;        
        /// <summary>
        /// Replaced as a whole on every refresh rather than edited in place, so bindings pick up
        /// the new list through the MenuItems change notification.
        /// </summary>
        private ObservableCollection<MenuItem> _menuItems;
        private bool _isUserLoggedIn;
        /// <summary>
        /// Set only by SetAccountState: 115 when signed in, where the email line is also filled,
        /// and 95 otherwise.
        /// </summary>
        private int _menuHeaderHeight;
        /// <summary>
        /// The header texts are filled by SetAccountState; the login handler also writes the two
        /// login/out strings directly after a successful login or logout.
        /// </summary>
        private string _logInOutText;
        private string _logInOutDescText;
        private string _userGreeting;
        private string _userEmail;

        /// <summary>
        /// Constructor for resolving the location, cloud and feedback services and subscribing to account and profile changes
        /// </summary>
        public MainMenuViewModel()
        {
            // Services are resolved once here, and _location and _cloud are readonly, so the same
            // instances serve this view model for its whole lifetime.
            _location = DependencyService.Get<ILocationService>();
            _cloud = DependencyService.Get<ICloudService>();
            _feedback = DependencyService.Get<IFeedback>();

            //stay up to date with sign in changes
            MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate", (sender, payload) =>
            {
                // The bool payload is ignored; SetAccountState re-reads the cloud service's own
                // authentication state, updates the header and rebuilds the entries.
                SetAccountState();
            });

            // Profile updates, profile deletions and sync refresh requests all take the same path,
            // recomputing HasProfiles before rebuilding the entries.
            MessagingCenter.Subscribe<IProfileService, IBoatProfile>(this, "PROFILE_UPDATED",
                (sender, arg) =>
                {
                    OnProfileUpdated();
                });

            MessagingCenter.Subscribe<IProfileService, string>(this, "profile deleted",
                (sender, arg) =>
                {
                    OnProfileUpdated();
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.REFRESH_MENU_ITEMS,
                (sender) =>
                {
                    OnProfileUpdated();
                });


            // Order matters here: SetAccountState already rebuilds the menu, but HasProfiles is
            // still false at that point, so that first list lacks the profile entries until
            // CheckProfiles and RefreshMenuItems below run. SetAccountState also sends CLOSE_MENU
            // during construction.
            SetAccountState();

            // Created after the first menu build; unlike the entry commands, this one is not
            // recreated when the menu refreshes.
            MainWebPageTapCommand = new Command(OnMainWebPageExecuted);

            CheckProfiles();
            RefreshMenuItems();
        }

        /// <summary>
        /// Bool to set if a user is logged in or not
        /// </summary>
        public bool IsUserLoggedIn
        {
            get => _isUserLoggedIn;
            set
            {
                // Raises the change notification on every set, even when the value is unchanged;
                // the other settable properties here follow the same pattern.
                _isUserLoggedIn = value;
                OnPropertyChanged(nameof(IsUserLoggedIn));
            }
        }

        /// <summary>
        /// Int to set if Header height is gonna shrink or not
        /// </summary>
        public int MenuHeaderHeight
        {
            get => _menuHeaderHeight;
            set
            {
                _menuHeaderHeight = value;
                OnPropertyChanged(nameof(MenuHeaderHeight));
            }
        }

        /// <summary>
        /// Icommand to set the main web page full ICommand
        /// </summary>
        public ICommand MainWebPageTapCommand
        {
            get => _mainwebtap;
            set
            {
                _mainwebtap = value;
                OnPropertyChanged(nameof(MainWebPageTapCommand));
            }
        }

        /// <summary>
        /// String to get the app version
        /// </summary>
        public string AppVersion => string.Format(AppResources.Version, _cloud.AppVersion);

        /// <summary>
        /// Bool to check if maintenance tab is visible
        /// </summary>
        public bool MaintenanceVisible
        {
            get => _maintenanceVisible;
            set
            {
                _maintenanceVisible = value;
                OnPropertyChanged(nameof(MaintenanceVisible));
            }
        }

        /// <summary>
        /// Bool to check if there are profiles
        /// </summary>
        public bool HasProfiles
        {
            // Setting this alone does not rebuild the menu; callers follow CheckProfiles with
            // RefreshMenuItems so the profile entries appear or disappear.
            get => _hasProfiles;
            set
            {
                _hasProfiles = value;
                OnPropertyChanged(nameof(HasProfiles)); 
            }
        }

        /// <summary>
        /// String to hold the login/out text
        /// </summary>
        public string LogInOutText
        {
            get => _logInOutText;
            set
            {
                 _logInOutText = value;
                OnPropertyChanged(nameof(LogInOutText));
            }
        }

        /// <summary>
        /// String to hold the login/out desc text
        /// </summary>
        public string LogInOutDescText
        {
            get => _logInOutDescText;
            set
            {
                _logInOutDescText = value;
                OnPropertyChanged(nameof(LogInOutDescText));
            }
        }

        /// <summary>
        /// Setter/Getter for user greeting
        /// </summary>
        public string UserGreeting
        {
            get => _userGreeting;
            set
            {
                _userGreeting = value;
                OnPropertyChanged(nameof(UserGreeting));
            }
        }

        /// <summary>
        /// Setter/Getter for user email
        /// </summary>
        public string UserEmail
        {
            get => _userEmail;
            set
            {
                _userEmail = value;
                OnPropertyChanged(nameof(UserEmail));
            }
        }

        /// <summary>
        /// The menu entries the view lists
        /// </summary>
        public ObservableCollection<MenuItem> MenuItems
        {
            get => _menuItems;
            set
            {
                _menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        /// <summary>
        /// Fixed at false with no setter, so a binding to it can only ever read false.
        /// </summary>
        public bool AllowChaos
        {
            get => false;
        }

        /// <summary>
        /// Function to refresh menu items
        /// </summary>
        private void RefreshMenuItems()
        {
            // Builds a fresh list and wraps it in a new collection; every TapCommand is recreated
            // too, so an entry object held from an earlier build no longer belongs to the shown
            // menu.
            MenuItems = new ObservableCollection<MenuItem>(GetMenuItems());
        }

        /// <summary>
        /// Function to create all menu items that the user can access
        /// </summary>
        /// <returns>List of menu item data</returns>
        private List<MenuItem> GetMenuItems()
        {
            // The order of the Add calls is the display order. Four entries need HasProfiles, two
            // or one depend on IsUserLoggedIn, and the other 17 are always present: 18 entries
            // with no profiles and no sign-in, 23 with profiles and a signed-in user.
            List<MenuItem> mItems = new List<MenuItem>();

            // The three profile checks are separate ifs on the same flag, keeping these entries
            // grouped at the top; Maintenance, also profile-only, comes later after the dealer
            // entries.
            if (HasProfiles)
            {
                // Command takes an Action, so the async lambda runs as an async void delegate and
                // the command does not wait for the navigation to finish.
                mItems.Add(new MenuItem()
                {
                    Title = AppResources.SavedProfiles,
                    Description = AppResources.ViewSavedProfiles,
                    TapCommand = new Command(async () => { await OnSavedProfilesCommandExecute(); })
                });
            }

            if (HasProfiles)
            {
                mItems.Add(new MenuItem()
                {
                    Title = AppResources.ObservedFaults,
                    Description = AppResources.FaultsObservedWhileAppRunning,
                    TapCommand = new Command(OnSavedFaultsCommandExecute)
                });
            }

            if (HasProfiles)
            {
                mItems.Add(new MenuItem()
                {
                    Title = AppResources.BlockedFaults,
                    Description = AppResources.BlockedFaultsDescription,
                    TapCommand = new Command(OnBlockedFaultsCommandExecute)
                });
            }

            mItems.Add(new MenuItem()
            {
                Title = AppResources.PreferredDealer,
                Description = AppResources.MyPreferredDealers,
                TapCommand = new Command(OnPreferredDealerCommandExecute)
            });

            // Description is left unset here, as it is for several title-only entries below.
            mItems.Add(new MenuItem()
            {
                Title = AppResources.FindAuthorizedMercuryDealer,
                TapCommand = new Command(OnDealerLocatorTapExecuted)
            });

            if (HasProfiles)
            {
                mItems.Add(new MenuItem()
                {
                    Title = AppResources.Maintenance,
                    Description = AppResources.LogMaintenancePerformed,
                    TapCommand = new Command(async () => await MaintenanceExecuted())
                });
            }

            mItems.Add(new MenuItem()
            {
                Title = AppResources.Holeshot,
                TapCommand = new Command(async () => await OnHoleshotCommandExecute())
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.Leaderboard,
                TapCommand = new Command(async () => await OnLeaderboardCommandExecute())
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.PerformanceGraph,
                TapCommand = new Command(async () => await OnPerformanceGraphCommandExecute())
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.MyPerformanceReport,
                TapCommand = new Command(OnPerformanceReportCommandExecute)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.SendFeedback,
                Description = AppResources.SendFeedbackToDevelopers,
                TapCommand = new Command(OnFeedbackExecuted)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.PurchaseModule,
                Description = AppResources.PurchaseVesselViewMobileModule,
                TapCommand = new Command(OnPurchaseExecuted)
            });

            //AIS menu listing

            mItems.Add(new MenuItem()
            {
                Title = AppResources.StopTheSpread,
                Description = AppResources.HelpPreventSpreadOfAIS,
                TapCommand = new Command(OnAISExecuted)
            });


            mItems.Add(new MenuItem()
            {
                Title = AppResources.Settings,
                Description = AppResources.ChangeApplicationSettings,
                TapCommand = new Command(async() => { await OnSettingsExecuted(); })
            });

            // Reset sits among the always-present entries, so it is offered even with no profiles;
            // DataResetExecuted asks for confirmation before deleting anything.
            mItems.Add(new MenuItem()
            {
                Title = AppResources.ResetAllData,
                TapCommand = new Command(DataResetExecuted)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.TermsOfUse,
                Description = AppResources.LicenseTermsConditions,
                TapCommand = new Command(OnTermsExecuted)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.PrivacyPolicy,
                Description = AppResources.WhatWeDoWithYourInfo,
                TapCommand = new Command(OnPrivacyPolicyExecuted)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.DoNotSell,
                TapCommand = new Command(OnDoNotSellExecuted)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.Faq,
                TapCommand = new Command(OnFaqExecuted)
            });

            mItems.Add(new MenuItem()
            {
                Title = AppResources.Website,
                TapCommand = new Command(OnWebsiteExecuted)
            });


            // Signed-in users get profile editing plus Log Out; others get a single Log In entry.
            // Both login/logout entries run the same handler, which branches on the cloud
            // service's state at tap time.
            if (IsUserLoggedIn)
            {
                mItems.Add(new MenuItem()
                {
                    Title = AppResources.UserProfile,
                    Description = AppResources.EditUserProfile,
                    TapCommand = new Command(async () => await OnUserProfileManagementExecuted())
                });

                mItems.Add(new MenuItem()
                {
                    Title = AppResources.LogOut,
                    Description = AppResources.LogOutOfYourAccount,
                    TapCommand = new Command(async () => await OnAccountManagementExecuted())
                });
            }
            else
            {
                mItems.Add(new MenuItem()
                {
                    Title = AppResources.LogInButton,
                    Description = AppResources.LoginToYourAccount,
                    TapCommand = new Command(async () => await OnAccountManagementExecuted())
                });
            }

            // About is added after every conditional entry, so it is always the last item.
            mItems.Add(new MenuItem()
            {
                Title = AppResources.About,
                TapCommand = new Command(async () => await OnAboutExecuted())
            });

            return mItems;
        }

        /// <summary>
        /// Function to handle settings execution
        /// </summary>
        /// <returns></returns>
        public async Task OnSettingsExecuted()
        {
            // The metrics event is recorded only after PushAsync completes, so a push that throws
            // records nothing.
            MessagingCenter.Send(this, "CLOSE_MENU");

            SettingsPage aboutPage = new SettingsPage();
            await Application.Current.MainPage.Navigation.PushAsync(aboutPage);

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Settings Page" }
            });
        }

        /// <summary>
        /// Function to handle privacy policy execution
        /// </summary>
        public void OnPrivacyPolicyExecuted()
        {
            // Here the event is recorded before the address is opened, so the tap is counted even
            // if building the Uri from the settings value throws.
            MessagingCenter.Send(this, "CLOSE_MENU");

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Privacy Policy" }
            });

            // The address comes from the user settings service; new Uri throws on a null or
            // malformed string before anything opens.
            IUserSettings userSettings = DependencyService.Get<IUserSettings>();
            Device.OpenUri(new Uri(userSettings.GetLocalizedPrivacyPolicyURL()));
        }

        /// <summary>
        /// Function to handle the do not sell execution
        /// </summary>
        public void OnDoNotSellExecuted()
        {
            // Same order as the privacy handler: close, record, then open the address read from
            // the user settings service.
            MessagingCenter.Send(this, "CLOSE_MENU");

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Do Not Sell" }
            });

            IUserSettings userSettings = DependencyService.Get<IUserSettings>();
            Device.OpenUri(new Uri(userSettings.GetLocalizedDoNotSellURL()));
        }

        /// <summary>
        /// Function to handle website execution
        /// </summary>
        public void OnWebsiteExecuted()
        {
            // Unlike the privacy and do-not-sell handlers, the event is recorded after the address
            // is opened, so a failing Uri skips it; FAQ and terms use this same order.
            MessagingCenter.Send(this, "CLOSE_MENU");

            IUserSettings userSettings = DependencyService.Get<IUserSettings>();
            Device.OpenUri(new Uri(userSettings.GetLocalizedVVMProductPage()));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "TalnoLix Website" }
            });
        }

        /// <summary>
        /// Function to handle FAQ execution
        /// </summary>
        public void OnFaqExecuted()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            Device.OpenUri(new Uri(DependencyService.Get<IUserSettings>().GetFaqUrl()));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "FAQ" }
            });
        }

        /// <summary>
        /// Function to handle terms execution
        /// </summary>
        public void OnTermsExecuted()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            IUserSettings userSettings = DependencyService.Get<IUserSettings>();
            Device.OpenUri(new Uri(userSettings.GetLocalizedTermsOfUseURL()));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Terms And Conditions" }
            });
        }

        /// <summary>
        /// Function to handle go to AIS page execution
        /// </summary>
        public async void OnAISExecuted()
        {
            // As an async void method, the command cannot observe a failure of PushAsync, and the
            // caller returns before the page is shown.
            MessagingCenter.Send(this, "CLOSE_MENU");

            AISPage AISPage = new AISPage();
            await Application.Current.MainPage.Navigation.PushAsync(AISPage);

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped",
                new Dictionary<string, string>
                {
                    {"Target", "AIS Page"}
                });
        }

        /// <summary>
        /// Method to go to user profile management
        /// </summary>
        /// <returns></returns>
        public async Task OnUserProfileManagementExecuted()
        {
            // CLOSE_MENU is sent here and again by OnAccountManagementExecuted on the fallback
            // path.
            MessagingCenter.Send(this, "CLOSE_MENU");

            // Authentication is checked at tap time, so a user whose session ended after the menu
            // was built is routed into the login flow instead of the profile page.
            if (_cloud.IsUserAuthenticated)
            {
                UserProfilePage page = new UserProfilePage();

                await Application.Current.MainPage.Navigation.PushAsync(page);

                MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped",
                    new Dictionary<string, string>
                    {
                        {"Target", "User Profile Page"}
                    });
            }
            else
            {
                await OnAccountManagementExecuted();
            }

        }

        /// <summary>
        /// Function to handle about page execution
        /// </summary>
        /// <returns></returns>
        public async Task OnAboutExecuted()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            AboutPage aboutPage = new AboutPage();
            await Application.Current.MainPage.Navigation.PushAsync(aboutPage);

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Application Detail Page" }
            });
        }

        /// <summary>
        /// Function to handle logging out/in
        /// </summary>
        public async Task OnAccountManagementExecuted()
        {
            // Serves both the Log In and Log Out entries, choosing the branch from the cloud
            // service's current state rather than from the entry that was tapped.
            MessagingCenter.Send(this, "CLOSE_MENU");

            // Signed-in branch: log out, show a two-second success toast, then switch the two
            // header texts to their login form. IsUserLoggedIn and the entries are not changed
            // here; they change when SetAccountState runs on a CloudAuthUpdate message.
            if (_cloud.IsUserAuthenticated)
            {
                await _cloud.LogOut();
                await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success,
                    AppResources.LoggedOut, AppResources.YouHaveSuccessfullyLoggedOut, TimeSpan.FromSeconds(2));

                LogInOutText = AppResources.LogInButton;
                LogInOutDescText = AppResources.LoginToYourAccount;
            }
            else
            {
                // The signed-out branch also calls LogOut before LoginAsync; the activity popup is
                // pushed after it and stays up while the login is awaited.
                await _cloud.LogOut();

                await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());

                // LoginAsync yields a pair: Item1 tells whether login succeeded, and Item2 carries
                // a message that is checked below for the error case.
                var x = await _cloud.LoginAsync();
                var success = x.Item1;
                var message = x.Item2;

                // PopAsync runs only when some popup is still on the stack, so an empty stack is
                // never popped; false turns off the pop animation.
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync(false);
                }

                if (success)
                {
                    await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success, AppResources.LoggedIn, AppResources.YouHavSuccessfullyLoggedIn, TimeSpan.FromSeconds(2));

                    LogInOutText = AppResources.LogOut;
                    LogInOutDescText = AppResources.LogOutOfYourAccount;
                }
                else if (message == "error")
                {
                    // Only the exact message "error" brings up the timeout alert; any other failed
                    // login ends without an alert and leaves the header texts unchanged.
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage($"{AppResources.Error}", $"{AppResources.LoginAttemptTimedOutCheckInternetConnection}", $"{AppResources.OK}"));

                }
            }
        }

        /// <summary>
        /// Function to handle saved profile execution
        /// </summary>
        /// <returns></returns>
        public async Task OnSavedProfilesCommandExecute()
        {
            // The event is recorded after the profile list page has been pushed.
            MessagingCenter.Send(this, "CLOSE_MENU");

            BoatProfileListPage page = new BoatProfileListPage(false);
            await Application.Current.MainPage.Navigation.PushAsync(page);

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Boat Profiles Page" }
            });
        }

        /// <summary>
        /// Function to handle showing the observed faults page
        /// </summary>
        /// <returns></returns>
        public void OnSavedFaultsCommandExecute()
        {
            // No page is pushed by this method: it creates a new SavedFaultsListViewModel, calls
            // PopulateProfiles on it and records the event, leaving what follows to that view
            // model.
            MessagingCenter.Send(this, "CLOSE_MENU");

            SavedFaultsListViewModel vm = new SavedFaultsListViewModel();
            vm.PopulateProfiles();

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Observed Faults Page" }
            });
        }

        /// <summary>
        /// Function to handle showing the blocked faults page
        /// </summary>
        /// <returns></returns>
        public void OnBlockedFaultsCommandExecute()
        {
            // Same pattern as the observed faults handler, using a new BlockedFaultsListViewModel.
            MessagingCenter.Send(this, "CLOSE_MENU");

            BlockedFaultsListViewModel vm = new BlockedFaultsListViewModel();
            vm.PopulateProfiles();

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Blocked Faults Page" }
            });
        }

        /// <summary>
        /// Function to handle viewing preferred dealers
        /// </summary>
        public async void OnPreferredDealerCommandExecute()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            // RedirectIfNoDealers is set on the view model before the page is built around it, so
            // the page receives the already configured instance.
            PreferredDealerListPage page = new PreferredDealerListPage(new PreferredDealerListViewModel { RedirectIfNoDealers = true });
            await Application.Current.MainPage.Navigation.PushAsync(page);

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Preferred Dealers Page" }
            });
        }

        /// <summary>
        /// Function to handle updating maintenance
        /// </summary>
        /// <returns></returns>
        public async Task MaintenanceExecuted()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            // Unlike the fault handlers, PopulateProfiles is awaited here, so the event is
            // recorded only after it finishes.
            MaintenanceEngineListViewModel vm = new MaintenanceEngineListViewModel();
            await vm.PopulateProfiles();

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Maintenance Page" }
            });
        }

        /// <summary>
        /// Function to handle running hole shot
        /// </summary>
        /// <returns></returns>
        public async Task OnHoleshotCommandExecute()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            PerfRunPage page = new PerfRunPage();
            await Application.Current.MainPage.Navigation.PushAsync(page);

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Performance Page" }
            });
        }

        /// <summary>
        /// Function to take user to leaderboard
        /// </summary>
        /// <returns></returns>
        public async Task OnLeaderboardCommandExecute()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            // The leaderboard and graph handlers record the event before pushing, so the tap is
            // counted even if the push fails.
            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Performance Leaderboard Page" }
            });

            LeaderboardPage page = new LeaderboardPage(new LeaderboardViewModel());
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Function to take user to performance graph
        /// </summary>
        /// <returns></returns>
        public async Task OnPerformanceGraphCommandExecute()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Performance Graph Page" }
            });

            // Each tap builds a new RunHistoryViewModel for the new page.
            RunHistPage page = new RunHistPage(new RunHistoryViewModel());
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Function to take user to performance report
        /// </summary>
        /// <returns></returns>
        public void OnPerformanceReportCommandExecute()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Performance Report Page" }
            });

            // No navigation here either: a new RunHistoryViewModel is created just to call
            // SaveHistogramExecuted, separate from any instance the graph handler created.
            RunHistoryViewModel vm = new RunHistoryViewModel();
            vm.SaveHistogramExecuted();
        }

        /// <summary>
        /// Function to handle opening the dealer locator at the current location
        /// </summary>
        public async void OnDealerLocatorTapExecuted()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            // The base address is the fallback whenever no usable position is found.
            string url = "https://www.boat-engines.example/en/us/find-a-dealer/";

            try
            {
                // The location service is started only if it is not running yet; this await
                // happens after the menu has already been asked to close.
                if (!_location.IsLocationStarted)
                {
                    await _location.StartLocationService(TimeSpan.FromMilliseconds(1000), 1, true);
                }

                // The position is read right after any start; a zero coordinate is treated as
                // having no fix.
                var position = _location.GetCurrentPosition();

                // Both coordinates must be non-zero, so a real point with latitude 0 (on the
                // equator) or longitude 0 also falls back to the base address.
                if ((position.Latitude != 0) && (position.Longitude != 0))
                {
                    // FormattableString.Invariant keeps '.' as the decimal separator, so a
                    // latitude of 45.5 is written as 45.5 rather than 45,5 under a comma-decimal
                    // culture.
                    url =
                        FormattableString.Invariant($"https://www.boat-engines.example/en/us/find-a-dealer/?latitude={position.Latitude}&longitude={position.Longitude}&q=Your%20Location");
                }
            }
            catch (Exception)
            {
                // Any failure while starting or reading the location is swallowed and the base
                // address is used, so the locator still opens.
                url = "https://www.boat-engines.example/en/us/find-a-dealer/";
            }

            Device.OpenUri(new Uri(url));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Dealer Locator" }
            });
        }

        /// <summary>
        /// Function to handle resetting data execution
        /// </summary>
        public async void DataResetExecuted()
        {
            // The BLE service is read both to word the prompt and, after confirmation, to
            // disconnect the module.
            var ble = DependencyService.Get<IBLEService>();

            var message = "Are you sure you want to delete all data?" +
                          (ble.IsModuleConnected ? " You will be disconnected." : "");

            // Nothing happens on No: the menu gets no CLOSE_MENU and no metrics event is recorded.
            var delete = await Application.Current.MainPage.DisplayAlert("Reset All Data", message, "Yes", "No");

            if (delete)
            {
                // The connection is checked again after the dialog because it may have changed
                // while the alert was open; the module is disconnected before the profiles are
                // removed.
                if (ble.IsModuleConnected)
                {
                    SystemLog.Instance.Info(
                        "MainMenuViewModel.DataResetExecuted : Disconnecting user after resetting all data.");
                    await ble.Disconnect(false);
                }

                DependencyService.Get<IProfileService>().RemoveAllProfiles();

                // This class does not subscribe to "data reset"; its own profile entries refresh
                // only through the profile or sync messages it listens to.
                MessagingCenter.Send(this, "data reset");
                MessagingCenter.Send(this, "CLOSE_MENU");
                await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success,
                    "Data reset complete", "", TimeSpan.FromSeconds(2));

                MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
                {
                    { "Target", "Data Reset" }
                });
            }
        }

        /// <summary>
        /// Function to handle going to the main web page
        /// </summary>
        public void OnMainWebPageExecuted()
        {
            // Reached through MainWebPageTapCommand rather than through a menu entry.
            MessagingCenter.Send(this, "CLOSE_MENU");
            Device.OpenUri(new Uri("https://boat-engines.example/en/us/"));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "TalnoLix Website" }
            });
        }

        /// <summary>
        /// Function to handle sending feedback
        /// </summary>
        public void OnFeedbackExecuted()
        {
            MessagingCenter.Send(this, "CLOSE_MENU");

            // The body begins with a blank line and a separator, then holds the device, OS and app
            // version lines, the sign-in provider when signed in, and one block per boat profile.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine("-----------");
            sb.AppendLine(AppResources.FeedbackEmailBody);
            sb.AppendLine();

            IDeviceInfo deviceInfo = Xamarin.Forms.DependencyService.Get<IDeviceInfo>();

            sb.AppendLine($"{deviceInfo.Brand} {deviceInfo.Model}");
            sb.AppendLine($"{deviceInfo.Os} {deviceInfo.OsVersion}");
            // The app version comes from a freshly resolved cloud service rather than _cloud; both
            // are DependencyService lookups of the same interface.
            sb.AppendLine($"VesselView Mobile {DependencyService.Get<ICloudService>().AppVersion}");

            if (_cloud.IsUserAuthenticated)
            {
                sb.AppendLine($"Logged in with {_cloud.UserProvider}");
            }

            sb.AppendLine();

            // Every stored profile is listed, each as a name line followed by per-engine lines and
            // a blank line.
            List<IBoatProfile> profiles = DependencyService.Get<IProfileService>().GetProfiles();

            foreach (var profile in profiles)
            {
                sb.AppendLine($"{profile.BoatName}:");

                // Engine ids run from 1 to NumberOfEngines inclusive; a profile with 0 engines
                // gets only its name line.
                for (int engineId = 1; engineId <= profile.NumberOfEngines; engineId++)
                {
                    IEngineInfo engineInfo = profile.GetEngineInfo(engineId);

                    string info = String.Empty;

                    // A missing engine info or a null serial leaves the serial part out.
                    if ((engineInfo != null) && (engineInfo.SerialNumber != null))
                    {
                        info += $"serial: {engineInfo.SerialNumber} ";
                    }

                    if ((engineInfo != null) && (engineInfo.CalibrationId != null))
                    {
                        // The calibration goes on its own indented line only after a non-empty
                        // serial, and NUL characters are trimmed from both ends. Serial "A1" with
                        // calibration "C7\0\0" gives "  serial: A1 " then "  calibration: C7"; an
                        // empty, non-null serial gives "  serial:  calibration: C7" on one line.
                        info += $"{(String.IsNullOrEmpty(engineInfo.SerialNumber) ? "" : Environment.NewLine + "  ")}calibration: {engineInfo.CalibrationId?.Trim('\0')}";
                    }

                    // An engine with neither value adds no line.
                    if (!String.IsNullOrEmpty(info))
                    {
                        sb.AppendLine($"  {info}");
                    }
                }

                sb.AppendLine();
            }

            // The whole mailto string, subject and body included, is escaped in one pass by
            // Uri.EscapeUriString, so spaces and line breaks become percent escapes while reserved
            // characters such as & and ? are left as they are.
            Device.OpenUri(
                new Uri(Uri.EscapeUriString(
                    $"mailto:support.vvm@engine-support.example?subject={AppResources.FeedbackEmailSubject}&body={sb.ToString()}")));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Send Feedback" }
            });
        }

        /// <summary>
        /// Function to handle purchase execution
        /// </summary>
        public void OnPurchaseExecuted()
        {
            // Opens a fixed external product address, then records the event.
            MessagingCenter.Send(this, "CLOSE_MENU");
            Device.OpenUri(
                new Uri(
                    "https://publications.engine-group.example/ProductDetails.asp?ProductCode=VV-MM"));

            MetricsManager.TrackEvent(eEventCategory.MenuNav, "Menu Item Tapped", new Dictionary<string, string>
            {
                { "Target", "Purchase Module" }
            });
        }

        /// <summary>
        /// Function to set user text to respective user login mode
        /// </summary>
        private void SetAccountState()
        {
            // Because of this send, the constructor and every CloudAuthUpdate message also close
            // the menu.
            MessagingCenter.Send(this, "CLOSE_MENU");

            // _cloud.UserProfile is read only on the signed-in branch, where the greeting is
            // formatted with the first name and the email is shown.
            if (_cloud.IsUserAuthenticated)
            {
                IsUserLoggedIn = true;
                LogInOutText = AppResources.LogOut;
                LogInOutDescText = AppResources.LogOutOfYourAccount;
                UserGreeting = String.Format(AppResources.UserGreeting, _cloud.UserProfile.FirstName);
                UserEmail = _cloud.UserProfile.Email;
                MenuHeaderHeight = 115;
            }
            else
            {
                IsUserLoggedIn = false;
                LogInOutText = AppResources.LogInButton;
                LogInOutDescText = AppResources.LoginToYourAccount;
                UserGreeting = AppResources.UserGreetingDefault;
                UserEmail = "";
                // The email is cleared to an empty string rather than null when signed out.
                MenuHeaderHeight = 95;

            }

            // The rebuild runs last so the login entries match the IsUserLoggedIn value set just
            // above.
            RefreshMenuItems();
        }

        /// <summary>
        /// Function to handle profile updates and deletions
        /// </summary>
        private void OnProfileUpdated()
        {
            // CheckProfiles must run first, since GetMenuItems reads HasProfiles to decide the
            // profile entries.
            CheckProfiles();
            RefreshMenuItems();
        }

        /// <summary>
        /// Function to check if profiles are present
        /// </summary>
        private void CheckProfiles()
        {
            List<IBoatProfile> profiles = DependencyService.Get<IProfileService>().GetProfiles();

            // A null list and an empty list are both treated as having no profiles.
            if (profiles != null && profiles.Count > 0)
            {
                HasProfiles = true;
            }
            else
            {
                HasProfiles = false;
            }
        }
    }
}
