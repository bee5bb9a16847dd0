/*
 * Builds the app's main master-detail screen and reacts to orientation, login, legal-consent and
 * connection events. The constructor wires the commands, builds the visual tree and subscribes to
 * messages, in that order. OnAppearing then shows the legal popup or asks for iOS notification
 * permission, runs the one-time login check and, when allowed, tries to reconnect to the last
 * module. A floating "peacock" menu of four moment buttons is animated open and closed by a 60 Hz
 * timer that shares state fields with the tap handlers. Orientation changes detected in
 * OnSizeAllocated drive named visual states on the header, carousel, menu and nav bar.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Moments;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.NavigationBar;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Extensions;
using VesselViewMobile.UI.Features.DeadEnd;
using VesselViewMobile.UI.Features.Menu;
using VesselViewMobile.UI.Features.Moment;
using VesselViewMobile.UI.Features.Preview;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Controls.Converters;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;

namespace VesselViewMobile.UI.Navigation
{
    /// <summary>
    /// Serves as its own binding source for the nav bar and the dim overlay, exposing tap commands
    /// and the PlusVisible, LandscapeOrientation and LandscapeMargin properties.
    /// </summary>
    public class MainNavigationPage : MasterDetailPage, ITapLock, IBLEDisconnect
    {
        protected Grid _baseGrid;
        protected RelativeLayout _viewArea;
        protected CarouselLayout _carousel;
        protected NavBar _navBar;
        protected List<Xamarin.Forms.MenuItem> MenuItems;
        protected MasterDetailHeader _header;

        private ICloudService _cloud;
        private bool _askedForLogin;
        private bool _skipLocationCheck;
        private bool _canTryConnect;
        private bool _justLoggedIn;
        private bool _alreadyEasyConnected;
        private bool _showedLegalThisSession;
        private bool _showedPreviewThisSession;
        /// <summary>
        /// Length of one menu animation in seconds, because the timer compares it against elapsed
        /// TotalSeconds; it is also one of the two values _delta toggles between.
        /// </summary>
        private static Double _frac = 0.25;
        /// <summary>
        /// Holds either 0 or _frac and so records the animation direction; the static _frac is set
        /// first, so this starts at 0.25 and the first toggle makes it 0 (opening).
        /// </summary>
        private Double _delta = _frac;
        private MainNavigationPageViewModel _vm;
        private Xamarin.Forms.Image[] _PeacockButtons;
        private Double _YOffest = 0.95;
        /// <summary>
        /// Proportional Y at which the menu buttons rest before the arc lift is subtracted.
        /// </summary>
        private Double _yStart = 0.5;
        private double _width;
        private double _height;
        /// <summary>
        /// True while the menu is closed; the dim overlay binds to its inverse, so it shows only
        /// while the menu is open.
        /// </summary>
        private bool _plusVisible = true;
        /// <summary>
        /// Set true before each animation starts; the timer callback returns it, so clearing it at
        /// the end stops the timer.
        /// </summary>
        private bool _isCurrentPage = false;
        /// <summary>
        /// Stops a second timer from starting while one animation is still running.
        /// </summary>
        private bool _okMove = false;
        private float _each;
        private float _eachinv;
        private double _seconds;
        private double _offset;
        private DateTime _PeacockBeginTime;
        private AbsoluteLayout _PeacockMenuLayout;
        /// <summary>
        /// Flipped at the end of each finished animation, so it reflects the state the menu has
        /// settled into.
        /// </summary>
        private bool _isMenuOpen;
        private double _RatioScreen;
        /// <summary>
        /// Set when an animation begins and cleared when it ends; tap handlers ignore taps while it
        /// is true.
        /// </summary>
        private bool _IsAnimating = false;
        private bool _open;

        private ICommand _CircleTapCommand;
        private ICommand _engineTapCommand;
        private bool _landscapeOrientation = false;
        private ICommand _mapTapCommand;
        private ICommand _historyTapCommand;
        private ICommand _checklistTapCommand;
        private Thickness _landscapeMargin = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// Static copy of the last visual-state name, "PortraitState" or "LandscapeState", for code
        /// that cannot reach this page instance.
        /// </summary>
        public static string OrientationState { get; set; }

        /// <summary>
        /// Keeps the main grid hidden until ShowMainPage sets _vm.IsVisible to true, so nothing
        /// shows before the login check finishes.
        /// </summary>
        public MainNavigationPage(MainNavigationPageViewModel vm)
        {
            BackgroundColor = Color.Black;
            _cloud = DependencyService.Get<ICloudService>();
            _vm = vm;
            _vm.IsVisible = false;
            BindingContext = _vm;
            // Xamarin.Forms shows master and detail side by side in portrait and as a popover in
            // landscape on devices that support splitting.
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            // SetCommands has to run before BuildUI, because BuildPeacockMenu copies the moment
            // command properties into gesture recognizers; built in the other order, they would
            // hold null.
            SetCommands();
            BuildUI();
            
            SubscribeToMessages();
        }
        /// <summary>
        /// Runs the login flow once per page instance; later calls only reveal the main page. When
        /// the user is not authenticated, it shows the preview page once per session unless a
        /// mandatory update is flagged.
        /// </summary>
        async Task CheckLogin()
        {
            var isMandatoryUpdateAvailable = DependencyService.Get<IRepositoryHelper>().GetProperty("MandatoryUpdate").Equals("true");

            // Each later OnAppearing takes this path, so login is not attempted again.
            if (_askedForLogin)
            {
                ShowMainPage();
                return;
            }

            // Set before the await, so an overlapping call during the login still takes the
            // early-return path.
            _askedForLogin = true;

            await _cloud.LoginAsync(true);

            if (!_cloud.IsUserAuthenticated)
            {
                // Makes the next OnAppearing skip the location check once, while the preview page
                // covers the screen.
                _skipLocationCheck = true;

                if (!_showedPreviewThisSession)
                {
                    // Pushing the preview is skipped when a mandatory update is pending, but the
                    // session flag is still set, so it won't be offered later this session.
                    if (!isMandatoryUpdateAvailable)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new AppPreviewPage());
                    }

                    _showedPreviewThisSession = true;
                }
            }

            ShowMainPage();
        }
        /// <summary>
        /// Only queues the popup with BeginInvokeOnMainThread and never awaits the user, so the
        /// caller continues to CheckLogin before the user answers.
        /// </summary>
        async Task ShowLegalStuff()
        {
            var isMandatoryUpdateAvailable = DependencyService.Get<IRepositoryHelper>().GetProperty("MandatoryUpdate").Equals("true");

            // With a mandatory update pending, nothing is shown and _canTryConnect is left as is;
            // CheckLogin's ShowMainPage sets it later.
            if (!isMandatoryUpdateAvailable)
            {
                // Legal terms already accepted: connection attempts are allowed right away and no
                // popup appears.
                if (string.Equals(DependencyService.Get<IRepositoryHelper>().GetProperty("AcceptedLegal"), "true"))
                {
                    _canTryConnect = true;
                    return;
                }

                var message = "";
                var title = "Privacy Policy -- UPDATED";
                var termsUrl = DependencyService.Get<IUserSettings>().GetLocalizedTermsOfUseURL();
                var privacyUrl = DependencyService.Get<IUserSettings>().GetLocalizedPrivacyPolicyURL();
                var doNotSellUrl = DependencyService.Get<IUserSettings>().GetLocalizedDoNotSellURL();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    
                    MetricsManager.TrackEvent(eEventCategory.Application, "Privacy Policy", new Dictionary<string, string>
                    {
                        { "Action", "Shown" },
                    });

                    // On iOS the cancel text and cancel action are both null, so the only choice
                    // is Agree; on other platforms declining closes the app.
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(title, message, AppResources.Agree, async () =>
                    {
                        // Saving acceptance first means a later launch takes the early return
                        // above, even if starting the services fails.
                        DependencyService.Get<IRepositoryHelper>().SetProperty("AcceptedLegal", "true");

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            _vm.AskForNotificationPermissions();
                        }

                        // Services start only after consent here; this file does not call
                        // StartServices on any other path.
                        await _vm.StartServices();
                        
                        MetricsManager.TrackEvent(eEventCategory.Application, "Privacy Policy", new Dictionary<string, string>
                        {
                            { "Action", "Accepted" },
                        });

                        _showedLegalThisSession = true;
                    }, termsUrl, privacyUrl, doNotSellUrl, Device.RuntimePlatform == Device.iOS ? null : AppResources.Cancel, Device.RuntimePlatform == Device.iOS ? null : new Action(async () =>
                    {
                        MetricsManager.TrackEvent(eEventCategory.Application, "Privacy Policy", new Dictionary<string, string>
                        {
                            { "Action", "Declined" },
                        });

                        // The null-conditional guards the lookup result, but awaiting a null task
                        // would still throw if no IMethods implementation is registered.
                        await DependencyService.Get<IMethods>()?.CloseApplication();
                    })));
                    
                });
            }
        }

        /// <summary>
        /// Each handler runs on the sender's MessagingCenter.Send call, and subscriptions are keyed
        /// to this instance and the given sender type.
        /// </summary>
        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<MainNavigationPageViewModel>(this, "TOGGLE_MORE_MENU", (sender) =>
            {
                OnMenuToggle();
            });

            MessagingCenter.Subscribe<MainMenuViewModel>(this, "CLOSE_MENU", (sender) =>
            {
                CloseMenu();
            });

            MessagingCenter.Subscribe<AppPreviewViewModel>(this, "LOGIN_SKIPPED", (sender) =>
            {
                ShowMainPage();
            });

            // Lets easy connect run even when this page is not on top of the navigation stack, for
            // the flow right after logging in.
            MessagingCenter.Subscribe<AppPreviewViewModel>(this, "justLoggedIn", (sender) =>
            {
                _justLoggedIn = true;
            });

            // Any ContentPage can send this to swap the detail for the dead-end page and clear the
            // navigation stack.
            MessagingCenter.Subscribe<ContentPage>(this, "SET_DEAD_END_PAGE", async (sender) =>
            {
                await SetToDeadEnd();
            });

            // Unlike OnAppearing, this path has no _alreadyEasyConnected guard, so each message
            // can start another reconnect attempt.
            MessagingCenter.Subscribe<ContentPage>(this, "ShouldStartEasyConnect", async (sender) =>
            {
                // True only when this page is the topmost entry of its own navigation stack,
                // meaning no pushed page covers it.
                bool isCurrentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] == this;

                // Waits until legal acceptance or ShowMainPage has allowed connecting; the Running
                // and Complete messages wrap the attempt so listeners can show progress.
                if (_canTryConnect)
                {
                    if ((isCurrentPage) || _justLoggedIn)
                    {
                        // START EASY CONNECT
                        MessagingCenter.Send(this, "EasyConnectRunning");
                        await _vm.TryConnectToLastModule();
                        MessagingCenter.Send(this, "EasyConnectComplete");
                    }
                }
            });
        }

        /// <summary>
        /// Both effects are needed together: the grid becomes visible through its IsVisible
        /// binding, and easy connect becomes allowed.
        /// </summary>
        private void ShowMainPage()
        {
            _vm.IsVisible = true;
            _canTryConnect = true;
        }

        /// <summary>
        /// Opens the master menu pane and records the event; CloseMenu is the matching path from
        /// the menu's own message.
        /// </summary>
        void OnMenuToggle()
        {
            
            IsPresented = true;

            MetricsManager.TrackEvent(eEventCategory.Navigation, "Menu Opened");
        }

        private void CloseMenu()
        {
            IsPresented = false;
        }

        /// <summary>
        /// Builds the parts first, because the visual state groups and grid placement below need
        /// the instances to exist.
        /// </summary>
        void BuildUI()
        {
            BuildUIGrid();
            BuildCarousel();
            BuildPeacockMenu();
            BuildNavBar();
            BuildHeader();

            //now set up trigger for navbar transition between portrait and landscape mode
            var NavLandscapeTrigger = new VisualStateGroup();
            var CarouselLandscapeTrigger = new VisualStateGroup();
            var StatusLandscapeTrigger = new VisualStateGroup();
            var PeacockTrigger = new VisualStateGroup();
            // Each part gets its own group, because a VisualState object can belong to only one
            // group; this is why matching state pairs are created four times.
            VisualStateManager.GetVisualStateGroups(_navBar).Add(NavLandscapeTrigger);
            VisualStateManager.GetVisualStateGroups(_carousel).Add(CarouselLandscapeTrigger);
            VisualStateManager.GetVisualStateGroups(_header).Add(StatusLandscapeTrigger);
            VisualStateManager.GetVisualStateGroups(_PeacockMenuLayout).Add(PeacockTrigger);


            // These names must match the strings OnSizeAllocated passes to GoToState, or the
            // setters never apply.
            var portraitstate = new VisualState { Name = "PortraitState" };
            NavLandscapeTrigger.States.Add(portraitstate);

            var portraitCarouselstate = new VisualState { Name = "PortraitState" };
            CarouselLandscapeTrigger.States.Add(portraitCarouselstate);

            var StatusLandscapeState = new VisualState { Name = "PortraitState" };
            StatusLandscapeTrigger.States.Add(StatusLandscapeState);

            var MenuPortraitState = new VisualState { Name = "PortraitState" };
            PeacockTrigger.States.Add(MenuPortraitState);


            var landscapeState = new VisualState { Name = "LandscapeState" };
            NavLandscapeTrigger.States.Add(landscapeState);

            var landscapeCarouselState = new VisualState { Name = "LandscapeState" };
            CarouselLandscapeTrigger.States.Add(landscapeCarouselState);

            var CarouselStatus = new VisualState { Name = "LandscapeState" };
            StatusLandscapeTrigger.States.Add(CarouselStatus);

            var MenuLanscapeState = new VisualState { Name = "LandscapeState" };
            PeacockTrigger.States.Add(MenuLanscapeState);
            
            // Matches the portrait padding setter, so the menu looks right before the first state
            // change.
            _PeacockMenuLayout.Padding = new Thickness(25, 0, 0, 0);
            


            // Dim overlay bound to this page with InverseBooleanConverter: PlusVisible true (menu
            // closed) hides it and false shows it over the content; the negative bottom margin
            // lets it run 10 units past its cell.
            var darkbrowscreen = new Grid
            {
                BackgroundColor = Color.Black,
                Opacity = 0.5,
                Margin = new Thickness(0, 0, 0, -10),
                BindingContext = this
            };
            darkbrowscreen.SetBinding(IsVisibleProperty, nameof(PlusVisible),
                converter: new InverseBooleanConverter());

            // Solid black strip whose -100 bottom margin pushes its 100-unit height below its
            // cell, filling the area under the nav bar.
            Grid bottombar = new Grid()
            {
                BackgroundColor = Color.Black,
                Margin = new Thickness(0, 0, 0, -100),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100,
                WidthRequest = 400

            };



            // Children added later draw above earlier ones, so the nav bar sits on top, and the
            // menu buttons sit above the dim overlay.
            _baseGrid.AddChild(_header, 0, 0, 1, 1);
            _baseGrid.AddChild(_carousel, 1, 0, 3, 1);
            _baseGrid.AddChild(darkbrowscreen, 0, 0, 3, 1);
            _baseGrid.AddChild(_PeacockMenuLayout, 1, 0, 3, 1);
            _baseGrid.AddChild(bottombar, 1, 0, 3, 1);
            _baseGrid.AddChild(_navBar, 3, 0, 1, 1);
            


            // Actions to take during the TO state transition.
            portraitstate.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            // Portrait: the nav bar sits in the bottom grid row as a full-width strip aligned to
            // the end.
            portraitstate.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 3 });
            portraitstate.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
            portraitstate.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });


            //Portrait mode for the carousel behind nav bar
            portraitCarouselstate.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 70) });


            // The header's portrait state clears the right margin that its landscape state adds.
            StatusLandscapeState.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) });

            MenuPortraitState.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(25, 0, 0, 0) });

            // Landscape: the nav bar spans all four rows and aligns to the end horizontally,
            // becoming a column at the right edge.
            landscapeState.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            landscapeState.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 0 });
            landscapeState.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 4 });
            landscapeState.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });


            // The 87-unit right margin here and on the header keeps content clear of the side nav
            // bar.
            landscapeCarouselState.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 87, 0) });

            
            CarouselStatus.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 87, 0) });

            // The extra 50-unit right padding keeps the menu buttons away from the side nav bar in
            // landscape.
            MenuLanscapeState.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(25, 0, 50, 0) });
            
            var page = new ContentPage
            {
                BackgroundColor = Color.Black,
                Title = "Main Page",
                Content = _baseGrid
            };
            // On iOS the detail page gets a 20-unit top inset on top of the safe-area setting; the
            // On<iOS> call below affects iOS only.
            if(Device.RuntimePlatform == Device.iOS)
            {
                page.Padding =  new Thickness(0, 20, 0, 0);
            }
            page.On<iOS>().SetUseSafeArea(true);
            Detail = page;
            // start with menu hidden
            IsPresented = false;
            // Master is set last, after Detail, with the pane hidden.
            SetMasterPage();
        }

        /// <summary>
        /// Runs on every layout pass; the guard limits state changes to real size changes. Width -1
        /// is the value Xamarin.Forms passes before layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) 
        {
            base.OnSizeAllocated(width, height);
            // Both width and height must differ from the stored values: rotating 400x800 to
            // 800x400 passes, while a change to width alone is ignored.
            if (width != -1.0 && width != _width && height != _height) 
            {
                _width = width;
                _height = height;
                var orientationState = "";

                // A square size (width equal to height) counts as portrait.
                if (width > height)
                {
                    //Landscape mode
                    orientationState = "LandscapeState"; 
                    LandscapeOrientation = true;
                }
                else
                {
                    //Portrait mode
                    orientationState = "PortraitState";
                    LandscapeOrientation = false;
                }
                VisualStateManager.GoToState(_navBar, orientationState);
                VisualStateManager.GoToState(_carousel, orientationState);
                VisualStateManager.GoToState(_header, orientationState);
                VisualStateManager.GoToState(_PeacockMenuLayout, orientationState);
                // Static state and the message are updated together, so subscribers and later
                // readers see the same orientation.
                OrientationState = orientationState;
                MessagingCenter.Send(this, "DeviceOrientationChanged", orientationState);
            }



        }

        /// <summary>
        /// The detail is replaced before popping, so the root page shown afterwards is already the
        /// dead-end page.
        /// </summary>
        async Task SetToDeadEnd()
        {
            Detail = new DeadEndPage();

            await Application.Current.MainPage.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// The header's margin follows LandscapeMargin through its binding.
        /// </summary>
        void BuildHeader()
        {
            _header = new MasterDetailHeader();
            _header.SetBinding(View.MarginProperty, nameof(LandscapeMargin));
        }

        /// <summary>
        /// The menu page is wrapped in a titled ContentPage, because Xamarin.Forms requires the
        /// master page of a MasterDetailPage to have a Title.
        /// </summary>
        void SetMasterPage()
        {
            var menuPage = new MainMenuPage(new MainMenuViewModel());
            var page = new ContentPage
            {
                BackgroundColor = Color.FromHex("#FF221E1F"),
                Title = "Options",
                Content = menuPage
            };

            if(Device.RuntimePlatform == Device.iOS)
            {
                page.Padding = new Thickness(0, 20, 0, 0);
            }

            page.On<iOS>().SetUseSafeArea(true);

            Master = page;
        }

        /// <summary>
        /// Rows are header (auto), carousel top (auto), stretching content (star) and nav bar
        /// (auto); overlays span rows 1 to 3.
        /// </summary>
        void BuildUIGrid()
        {
            _baseGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                }
            };
            // Binds to the path "IsVisible" on the grid's binding context; with the view model as
            // context, the grid stays hidden until ShowMainPage runs.
            _baseGrid.SetBinding(IsVisibleProperty, nameof(_vm.IsVisible));
        }
        void BuildCarousel()
        {
            _carousel = new CarouselLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(DynamicTemplateLayout))
            };
            _carousel.BackgroundColor = Color.Black;
            // The carousel's items and selection come from the view model's Pages and CurrentPage;
            // the two-way binding lets a swipe update CurrentPage, and SetCurrentPage move the
            // carousel.
            _carousel.SetBinding(CarouselLayout.ItemsSourceProperty, "Pages");
            _carousel.SetBinding(CarouselLayout.SelectedItemProperty, "CurrentPage", BindingMode.TwoWay);
            _carousel.SetBinding(Xamarin.Forms.View.MarginProperty, nameof(LandscapeMargin));
        }
        public ICommand CircleTapCommand => _CircleTapCommand;

        /// <summary>
        /// Taps during an animation are dropped, so a second tap cannot reverse a half-played
        /// animation.
        /// </summary>
        private void OnCircleTapCommand(object s)
        {
            if (_IsAnimating == false)
            {
                _isCurrentPage = true;
                ExpandContractMenu();
            }
        }

        /// <summary>
        /// Toggles the peacock menu: it flips PlusVisible, resets the buttons below the layout,
        /// and, if no animation is running, reverses _delta and starts a 60 Hz timer that moves
        /// each button along an arc for _frac seconds.
        /// </summary>
        void ExpandContractMenu()
        {
            double x;
            double y;
            double lastx1 = 0;
            double lasty1 = 0;
            double lastx4 = 0;
            double lasty4 = 0;


            // Flipped before the animation, so the dim overlay and the logged target change right
            // away on each tap.
            PlusVisible = !PlusVisible;

            if (PlusVisible)
            {
                MetricsManager.TrackEvent(eEventCategory.MainNavigation, "Main Navigigation Tapped", new Dictionary<string, string>
                {
                    { "Target", "Open Moment Sub-Menu" },
                });
            }
            else
            {
                MetricsManager.TrackEvent(eEventCategory.MainNavigation, "Main Navigigation Tapped", new Dictionary<string, string>
                {
                    { "Target", "Close Moment Sub-Menu" },
                });
            }

            // Gives the zero-height layout room before opening; the timer sets the height back to
            // 0 after a close completes.
            if (_isMenuOpen == false)
            {
                 _PeacockMenuLayout.HeightRequest = 150;
            }

            // Set before the timer starts, so taps that arrive in the meantime are ignored.
            _IsAnimating = true;
            var count = _PeacockButtons.Length;

            // A Y of 1.5 in proportional units places each button below the layout, so every
            // animation starts from the hidden spot.
            for (int i = 0; i < count; i++)
            {
                    AbsoluteLayout.SetLayoutBounds(_PeacockButtons[i], new Rectangle(0, 1.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }
        

            // If a timer is already running, no new one is started and _delta stays unchanged.
            if (_okMove == false)
            {
                _okMove = true;

                // Reverses direction: _delta 0 plays the opening path, _delta _frac plays the
                // closing path.
                if (_delta == 0)
                {
                    _delta = _frac;
                }
                else
                {
                    _delta = 0;

                }
                _seconds = 0;
                _offset = 0;
                // The elapsed time is measured from here, so the animation takes about _frac
                // seconds whatever the tick rate.
                _PeacockBeginTime = DateTime.Now;


                //start timer ticking on UI thread
                Device.StartTimer(TimeSpan.FromSeconds(1.0 / 60.0), () =>
               {            
               //while time hasn't elapsed       
                   if (_okMove == true && (_seconds < _frac))
                   {

                        //update time variable
                        _seconds = Math.Min((DateTime.Now - _PeacockBeginTime).TotalSeconds, _frac);
                       // _offset runs from 0 to 0.25 when opening, and from 0.25 to 0.5 when
                       // closing.
                       _offset = _seconds + _delta;

                        // openTime grows from 0 to _frac while opening and shrinks from _frac to 0
                        // while closing, so the height curve plays in reverse on close.
                        var openTime = 0.0;
                       // Closing case: openTime falls from 0.25 to 0, so the lift curve below runs
                       // backwards.
                       if (_delta == _frac)
                       {
                           openTime = Math.Abs(_frac - _seconds);
                       }
                       // Opening case: openTime rises from 0 to 0.25 together with the elapsed
                       // time.
                       if (_delta == 0)
                       {
                           openTime = _seconds;
                       }

                        // Horizontal spread from 0 to 0.25: at _offset 0 the sine is sin(-pi/2) =
                        // -1, giving 0; at 0.25 it is sin(pi/2) = 1, giving 0.25; at 0.5 it is
                        // sin(3pi/2), giving 0 again.
                        var offset = ((Math.Sin(Math.PI * 4 * (_offset - (0.125)))) + 1) / 8;

                        for (int i = 0; i < _PeacockButtons.Length; i++)
                        {

                        // Per-button weight, symmetric around 2: about 0.35, 1.36, 2.64 and 3.65
                        // for buttons 0 to 3. When fully open, the lift is about 0.31 for the
                        // outer buttons and 0.52 for the inner ones, which forms the arc.
                        var time = ((float)Math.Sin(0.65f * (i - 1.5f)) + 1f) * 2f;
                        // The acos argument is time * 0.5 * (openTime / _frac) - 1. It stays within
                        // [-1, 1] because time is at most 4 and openTime is at most _frac.
                        // sin(acos(z)) is sqrt(1 - z*z), so the lift is between 0 and 0.55.
                        var primeTime = 0.55 * Math.Sin(Math.Acos(time * 0.5 * (openTime / _frac) - 1));

                        var gravity = (float)Math.Min(0, 5 * Math.Pow(5 * (float)openTime, 5));

                        // With four buttons, base2 is 0.25.
                        var base2 = (1f) / _PeacockButtons.Length;
                        _each = ((((float)time + i) / 2) * base2);
                        // _eachinv is about 0.957 for button 0 and 0.169 for button 3, so the
                        // outer buttons take the ends of the horizontal spread.
                        _eachinv = Math.Abs(((((float)time + i) / 2) * base2) - 1);

                         // Equal to 4.21 * offset * (1 - _eachinv). When fully open (offset 0.25):
                         // button 0 gets x ≈ 4.21*0.25*0.043 ≈ 0.045, and button 3 gets ≈
                         // 4.21*0.25*0.831 ≈ 0.875.
                         x = 0 + ((4.21) * (offset - _eachinv * offset));
                         // Lower proportional Y means higher on screen, so subtracting the lift
                         // raises a button from its 0.5 rest height.
                         y = _yStart - primeTime - gravity;

                            // The layout uses PositionProportional flags, so x and y are fractions
                            // of the layout's free space.
                            AbsoluteLayout.SetLayoutBounds(_PeacockButtons[i], new Rectangle(x, y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                            if (i == 0)
                            {
                                lastx1 = x;
                                lasty1 = y;
                            }
                            if (i == 3)
                            {
                                lastx4 = x;
                                lasty4 = y;
                            }
                        }

                    // While animating this returns true, set by the caller, which keeps the timer
                    // ticking.
                    return _isCurrentPage;

                   }
                   else
                   {
                    // Reached on the tick after _seconds reaches its clamp at _frac, so the last
                    // frame is always drawn at exactly _frac.
                    if (_IsAnimating == true)
                       {
                           // After a close, the height goes back to 0 so the empty layout takes no
                           // space; after an open, it keeps the 150 set at the start.
                           if (_isMenuOpen == true)
                           {
                               _PeacockMenuLayout.HeightRequest = 0;
                               _isMenuOpen = false;
                           }

                           else if (_isMenuOpen == false)
                           {
                               _isMenuOpen = true;
                           }
                       }
                       // Clearing these re-enables taps and new animations; _isCurrentPage false
                       // makes the return below stop the timer.
                       _okMove = false;
                       _IsAnimating = false;
                       _isCurrentPage = false;


                    if(lastx1 == 0 && lasty1 == 0.9)
                    {
                        for (int i = 0; i < _PeacockButtons.Length; i++)
                        {
                            AbsoluteLayout.SetLayoutBounds(_PeacockButtons[i], new Rectangle(0, 2.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                        }
                    }



                    return _isCurrentPage;
                   }
               });

            }
        }
        /// <summary>
        /// Builds the four moment buttons, each tied to the command its property holds at this
        /// moment, inside a zero-height AbsoluteLayout aligned to the end.
        /// </summary>
        void BuildPeacockMenu()
        {
            // Button order sets animation index i, so buttons 0 and 3 take the outer, lower arc
            // positions and 1 and 2 the inner, higher ones.
            _PeacockButtons = new Xamarin.Forms.Image[]
            {
                new Xamarin.Forms.Image
                {
                        Source = "MomentCamera_100.png",
                        BackgroundColor = Color.Transparent,
                        WidthRequest = 50,
                        HeightRequest = 50,
                        GestureRecognizers = { new TapGestureRecognizer{ Command = PicMomentTapCommand } },
                },
                
               new Xamarin.Forms.Image
                {
                        Source = "MomentFish_100.png",
                        BackgroundColor = Color.Transparent,
                        WidthRequest = 50,
                        HeightRequest = 50,
                        GestureRecognizers = { new TapGestureRecognizer{ Command = CatchMomentTapCommand } },
                },

                new Xamarin.Forms.Image
                {
                        Source = "MomentPin_100.png",
                        BackgroundColor = Color.Transparent,
                        WidthRequest = 50,
                        HeightRequest = 50,
                        GestureRecognizers = { new TapGestureRecognizer{ Command = LocMomentTapCommand } },
                },

                new Xamarin.Forms.Image
                {
                        Source = "HazardRound_100.png",
                        BackgroundColor = Color.Transparent,
                        WidthRequest = 50,
                        HeightRequest = 50,
                        GestureRecognizers = { new TapGestureRecognizer{ Command = HazMomentTapCommand } },
                },
           };

            _PeacockMenuLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 0,
            };

            _PeacockMenuLayout.SetBinding(Xamarin.Forms.View.MarginProperty, nameof(LandscapeMargin));

            foreach (var ui in _PeacockButtons)
            {
                _PeacockMenuLayout.Children.Add(ui);
                // PositionProportional makes the Rectangle X and Y values set during animation
                // fractions, while the size stays AutoSize.
                AbsoluteLayout.SetLayoutFlags(ui, AbsoluteLayoutFlags.PositionProportional);
            }
        }

        /// <summary>
        /// Called on each appearance to put every button back at the hidden position below the
        /// layout.
        /// </summary>
        void MakeMenu()
        {
            _PeacockBeginTime = DateTime.Now;
            for (int i = 0; i < _PeacockButtons.Length; i++)
            {
                AbsoluteLayout.SetLayoutBounds(_PeacockButtons[i], new Rectangle(0, 1.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }

        }



        /// <summary>
        /// The nav bar binds to this page, which is where its tap commands and orientation
        /// properties live.
        /// </summary>
        void BuildNavBar()
        {
            _navBar = new NavBar();
            _navBar.BindingContext = this;
            _navBar.VerticalOptions = LayoutOptions.End;
            _navBar.Padding = new Thickness(0, 0, 0, -5);
        }
        public ICommand EngineTapCommand
        {
            get => _engineTapCommand;
            set
            {
                _engineTapCommand = value;
            }
        }
        /// <summary>
        /// The tab handlers only tell the view model which MainViews entry to show; the carousel
        /// then follows through its CurrentPage binding.
        /// </summary>
        public void OnEngineTapped()
        {
            _vm.SetCurrentPage((int)MainViews.Engine);
        }
        /// <summary>
        /// Raises PropertyChanged only on a real change, so the overlay binding updates just once
        /// per toggle.
        /// </summary>
        public bool PlusVisible
        {
            get => _plusVisible;
            set
            {
                if (_plusVisible != value)
                {
                    _plusVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Set from OnSizeAllocated on every orientation change, with change notification for bound
        /// views.
        /// </summary>
        public bool LandscapeOrientation
        {
            get => _landscapeOrientation;
            set
            {
                if (_landscapeOrientation != value) 
                { 
                    _landscapeOrientation = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The header, carousel and menu layout bind their Margin to this property; the page never
        /// assigns it, so it keeps the zero thickness it starts with.
        /// </summary>
        public Thickness LandscapeMargin
        {
            get => _landscapeMargin;
            set
            {
                if (_landscapeMargin != value)
                {
                    _landscapeMargin = value;
                    OnPropertyChanged();
                }
            }
        }
        public ICommand MapTapCommand
        { 
            get => _mapTapCommand;
            set{
                _mapTapCommand = value;
            }
        }
        public void OnMapTapped()
        {
            _vm.SetCurrentPage((int)MainViews.Map);
        }
        public ICommand HistoryTapCommand
        {
            get => _historyTapCommand;
            set{
                _historyTapCommand = value;
            }
        }
        public void OnHistoryTapped()
        {
            _vm.SetCurrentPage((int)MainViews.History);
        }
        public ICommand ChecklistTapCommand
        {
            get => _checklistTapCommand;
            set{
                _checklistTapCommand = value;
            }
        }
        public void OnChecklistTapped()
        {
            _vm.SetCurrentPage((int)MainViews.Checklist);
        }

        public ICommand PicMomentTapCommand { get; set; }
        public void OnPicMomentTapCommand()
        {
            MomentTapNavigation(MomentType.Pic);
        }
        public ICommand CatchMomentTapCommand { get; set; }
        public void OnCatchMomentTapCommand()
        {
            MomentTapNavigation(MomentType.Catch);
        }
        public ICommand LocMomentTapCommand { get; set; }
        public void OnLocMomentTapCommand()
        {
            MomentTapNavigation(MomentType.Location);
        }
        public ICommand HazMomentTapCommand { get; set; }
        public void OnHazMomentTapCommand()
        {
            MomentTapNavigation(MomentType.Hazard);
        }

        /// <summary>
        /// Handles all four moment buttons: it closes the peacock menu, pushes a capture page for
        /// the chosen type and records which type was opened.
        /// </summary>
        async void MomentTapNavigation(MomentType momentType)
        {

            // The tap lock stops a second tap from starting another navigation while this one is
            // still awaiting; the method only proceeds when AcquireTapLock returns true.
            if (this.AcquireTapLock())
            {
                // A tap during an animation is ignored, but the lock below is still released.
                if (!_IsAnimating) 
                {
                    _isCurrentPage = true;
                    // The menu is open when a button is tapped, so this toggle starts the closing
                    // animation as the capture page is pushed.
                    ExpandContractMenu();


                    MomentCapturePage vt = new MomentCapturePage(new MomentCaptureViewModel(momentType));

                    // The metric is logged only after the push completes.
                    await Application.Current.MainPage.Navigation.PushAsync(vt);

                    switch (momentType)
                    {
                        case MomentType.Pic:
                            {
                                MetricsManager.TrackEvent(eEventCategory.MomentTracking, "Moment Page", new Dictionary<string, string>
                                {
                                    { "Type", "General" },
                                });

                                break;
                            }
                        case MomentType.Catch:
                            {
                                MetricsManager.TrackEvent(eEventCategory.MomentTracking, "Moment Page", new Dictionary<string, string>
                                {
                                    { "Type", "Fish" },
                                });

                                break;
                            }
                        case MomentType.Location:
                            {
                                MetricsManager.TrackEvent(eEventCategory.MomentTracking, "Moment Page", new Dictionary<string, string>
                                {
                                    { "Type", "Location" },
                                });

                                break;
                            }
                        case MomentType.Hazard:
                            {
                                MetricsManager.TrackEvent(eEventCategory.MomentTracking, "Moment Page", new Dictionary<string, string>
                                {
                                    { "Type", "Hazard" },
                                });

                                break;
                            }
                    }
                }
                // Released after the awaited push, so taps stay blocked for the whole navigation.
                this.ReleaseTapLock();
            }
        }
        /// <summary>
        /// Each command wraps a handler on this page; the moment commands must exist before
        /// BuildPeacockMenu reads them.
        /// </summary>
        void SetCommands()
        {
            _CircleTapCommand = new Command(OnCircleTapCommand);
            EngineTapCommand = new Command(OnEngineTapped);
            MapTapCommand = new Command(OnMapTapped);
            HistoryTapCommand = new Command(OnHistoryTapped);
            ChecklistTapCommand = new Command(OnChecklistTapped);
            PicMomentTapCommand = new Command(OnPicMomentTapCommand);
            CatchMomentTapCommand = new Command(OnCatchMomentTapCommand);
            LocMomentTapCommand = new Command(OnLocMomentTapCommand);
            HazMomentTapCommand = new Command(OnHazMomentTapCommand);
        }
        /// <summary>
        /// The order matters: the legal prompt is queued, login is settled, the buttons are reset,
        /// location is checked, and then easy connect may run once per page instance.
        /// </summary>
        protected override async void OnAppearing()
        {

            // Reads a Boolean that is expected to be stored under this key in the application
            // properties; without legal display, iOS still asks for notification permission here.
            if ((bool)Application.Current.Properties["ShowLegal"])
            {
                await ShowLegalStuff();
            }
            else
            {
                //Only get notification permissions should we need to for iOS
                if(Device.RuntimePlatform == Device.iOS) 
                {
                    _vm.AskForNotificationPermissions();
                }
            }
            // Sets _canTryConnect through ShowMainPage and may set _skipLocationCheck, which both
            // steps below depend on.
            await CheckLogin();


            base.OnAppearing();

            //Build the Menu for the Navigation Bar
            MakeMenu();

            // The skip flag is used once, so the next appearance checks location again.
            if (_skipLocationCheck)
            {
                _skipLocationCheck = false;
            }
            else
            {
                await _vm.CheckLocationEnabled();
            }

            // Reconnects only when this page is visible on top of its stack, or right after a
            // login reported by the preview page.
            bool isCurrentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] == this;

            // _alreadyEasyConnected is set only after an attempt, so a later appearance does not
            // reconnect again; the ShouldStartEasyConnect message is the way to retry.
            if (!_alreadyEasyConnected && _canTryConnect)
            {
                if ((isCurrentPage) || _justLoggedIn)
                {
                    // START EASY CONNECT
                    MessagingCenter.Send(this, "EasyConnectRunning");
                    await _vm.TryConnectToLastModule();
                    MessagingCenter.Send(this, "EasyConnectComplete");
                    _alreadyEasyConnected = true;
                }
            }
        }
        /// <summary>
        /// Closes an open peacock menu a second after the page is hidden, so it is closed on
        /// return.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // PlusVisible false means the menu is open.
            if (PlusVisible == false)
            {
                // This toggle does not check _IsAnimating, so the wait gives any running animation
                // time to finish, since its length is _frac (0.25 s).
                await Task.Delay(1000);


                _isCurrentPage = true;
                ExpandContractMenu();
            }
        }
        /// <summary>
        /// Asks for confirmation instead of leaving the page: Yes closes the app through IMethods,
        /// No only logs the cancellation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                MetricsManager.TrackEvent(eEventCategory.Application, "Alert Displayed", new Dictionary<string, string>()
                {
                    { "Message", AppResources.ExitTheApplication }
                });

                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Exit, AppResources.ExitTheApplication, AppResources.Yes, async () =>
                {
                    MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>()
                    {
                        { "Action", "Application Exit Confirmed" }
                    });

                    MetricsManager.TrackEvent(eEventCategory.Application, "Application Exit");

                    await DependencyService.Get<IMethods>()?.CloseApplication();
                }, AppResources.No, () =>
                {
                    MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>()
                {
                    { "Action", "Application Exit Cancelled" }
                });
                }));
            });

            // Returning true tells Xamarin.Forms the back press is handled, so the default back
            // navigation does not run.
            return true;
        }

        /// <summary>
        /// Storage that the ITapLock extension methods read and write for AcquireTapLock and
        /// ReleaseTapLock.
        /// </summary>
        public TapLockVars TapLockVars { get; set; }
    }
}
