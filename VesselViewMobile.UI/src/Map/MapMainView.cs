/*
 * Builds the map tab: a weather bar on top, a map that reloads points of interest as it pans, a
 * pin detail panel that slides up from the bottom, and a drop-down menu of six point-of-interest
 * filter buttons. The constructor wires commands first, then builds the map and the menu, and
 * finally listens for orientation messages. Menu state lives in shared fields (`_isMenuOpen`,
 * `_IsAnimating`, `okMove`, `delta`) that `OnMenuButtonTap`, `ExpandContractMenu` and a 60 Hz
 * timer read and change. Without Google Play services only a message is shown, and neither the map
 * nor the menu is built.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using TK.CustomMap;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Map;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Extensions;
using VesselViewMobile.UI.Features.Weather;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using VesselViewMobile.Globalization.Resx;

namespace VesselViewMobile.UI.Features.Map
{
    /// <summary>
    /// Map Native Tab View
    /// </summary>
    public class MapMainView : ContentView, ITapLock
    {
        /// <summary>
        /// Xamarin.Form Grid is used to build up the entire layout for this view component
        /// </summary>
        Grid _viewGrid;
        /// <summary>
        /// Holds the point-of-interest detail panel. It starts transparent and moved 100 units
        /// down, and `AnimateDetailPanel` slides it in and out.
        /// </summary>
        Grid _detailGrid;

        /// <summary>
        /// TKmap component for the custom map
        /// </summary>
        TKCustomMap _map;

        MapMainViewModel _vm;
        /// <summary>
        /// Map centre at the last point-of-interest reload. A latitude of 0 (the default value) is
        /// treated as "not yet set", so the first region change records its centre here.
        /// </summary>
        TK.CustomMap.Position _prevPosition;

        /// <summary>
        /// Six filter buttons, one per `POIType`. They are hidden until the menu opens, and the
        /// timer moves them along a sine curve.
        /// </summary>
        ToggleButton[] DropButtons;

        ToggleButton menubutton;

        StackLayout st;

        /// <summary>
        /// Start time of the current menu animation; elapsed time is measured from here on each
        /// timer tick.
        /// </summary>
        DateTime beginTime;

        AbsoluteLayout absoluteLayout;

        /// <summary>
        /// Duration of one menu animation in seconds. The elapsed time is capped at this value, and
        /// once it is reached the next tick ends the timer.
        /// </summary>
        static double frac = 0.25;

        /// <summary>Indicates if the menu drop down animation is running.</summary>
        bool isCurrentPage;

        /// <summary> TapLock.</summary>
        public TapLockVars TapLockVars { get; set; }
        /// <summary>
        /// True while a menu timer is running, so a second call to `ExpandContractMenu` cannot
        /// start another timer.
        /// </summary>
        bool okMove;
        /// <summary>
        /// Phase offset added to the elapsed time. It toggles between 0 (opening, offset 0 to 0.25)
        /// and `frac` (closing, offset 0.25 to 0.5). Starting at `frac` makes the first tap open
        /// the menu.
        /// </summary>
        double delta = frac;
        float each;
        float eachinv;
        double seconds;
        double offset;
        double RatioScreen;
        /// <summary>
        /// Set for the whole animation. While it is set, `OnMenuButtonTap` ignores taps, and the
        /// timer's final tick flips the open state only when it is set.
        /// </summary>
        bool _IsAnimating;
        
        /// <summary> Determines if the menu is Dropdown or from the side.</summary>
        string TypeMenu = "Dropdown";

        /// <summary> Determines if the menu is Open or Closed.</summary>
        bool _isMenuOpen;
        /// <summary>
        /// Set when an orientation change closes an open menu. `OnMenuButtonTap` then inverts the
        /// landscape flag for that one call.
        /// </summary>
        bool _isOrientationChanging;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vm"></param>
        public MapMainView(MapMainViewModel vm)
        {
            // The view model becomes the binding source, so every string path bound below (`Pins`,
            // `Weather`, `SelectedPin`, and so on) resolves against it.
            _vm = vm;
            BindingContext = _vm;       
            
            // Row 0 sizes to the weather bar, and row 1 takes the rest for the map and its
            // overlays. The third row has zero height.
            _viewGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                                {
                                   new RowDefinition(){ Height = new GridLength(1, GridUnitType.Auto)},
                                   new RowDefinition(){ Height = new GridLength(9, GridUnitType.Star)},
                                   new RowDefinition(){ Height = new GridLength(0, GridUnitType.Auto)}
                                }
            };

            // Must run before `BuildMenu`, which copies `MenuButtonTapCommand` into the menu
            // button; called later, the button's `Command` would be null.
            SetCommands();
            // The map, the menu and the detail panel are all created only in this branch.
            // Otherwise row 1 holds just the message frame below.
            if (_vm.IsGooglePlayServicesInstalled)
            {
                CreateMap();
                BuildMenu();
                MakeMenu();
            }
            else
            {
                Frame styledFrame = new Frame()
                {
                    OutlineColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10),
                    Content = new ExtendedLabel()
                    {
                        Text = AppResources.GooglePlayServicesMissing,
                        FontSize = 50,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.White,
                        BackgroundColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Style = Application.Current.Resources["HandsetFontStyle"] as Style
                    }
                };

                _viewGrid.AddChild(styledFrame, 1, 0);
            }
            // Set after every child is added, so the finished grid becomes the view's content in
            // one step.
            base.Content = _viewGrid;
            
            // The message carries the new orientation as "PortraitState" or another string, which
            // counts as landscape here.
            MessagingCenter.Subscribe<MainNavigationPage,string>(this, "DeviceOrientationChanged", async (page,s) =>
            {
                // An open menu is closed through its toggle command. `_isOrientationChanging`
                // makes the close use the orientation the menu was opened in, not the new one.
                if (_isMenuOpen)
                {
                    _isOrientationChanging = true;
                    menubutton.ToggleCommand.Execute(null);
                }
                // Only on iOS, where the map has a fixed width request instead of a width
                // constraint, the width is reset to the smaller screen dimension in portrait and
                // the larger in landscape.
                if (Device.RuntimePlatform == "iOS")
                {
                    ScreenInfo screenInfo = new ScreenInfo();
                    if (s == "PortraitState")
                    {
                        _map.WidthRequest = Math.Min(screenInfo.ScreenHeight, screenInfo.AppWidth);
                    }
                    else
                    {
                        _map.WidthRequest = Math.Max(screenInfo.ScreenHeight, screenInfo.AppWidth);
                    }
                }
            });
        }
                
        /// <summary>
        /// Sets the commands for the bindable objects
        /// </summary>
        private void SetCommands()
        {
            // Binds the menu button's command to `OnMenuButtonTap`.
            MenuButtonTapCommand = new Command(OnMenuButtonTap);
        }

        private void MapMainView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void MapMainView_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void MapMainView_SizeChanged(object sender, EventArgs e)
        {
        }

        private void MapMainView_LayoutChanged(object sender, EventArgs e)
        {
        }

        private void MapMainView_Focused(object sender, FocusEventArgs e)
        {
        }

        private void CreateMap()
        {
            // The region from the view model is passed both to the constructor and through the
            // `MapRegion` binding below.
            _map = new VVMMap(_vm.MapRegion);
            _map.IsClusteringEnabled = false;
           

            //set the bindings
           _map.SetBinding(TKCustomMap.MapCenterProperty.BindableProperty, "MapCenter");
            // These bindings keep pins, shapes, tiles and the selected pin in step with the view
            // model. The selected pin also feeds the detail panel through its own binding.
            _map.SetBinding(TKCustomMap.PinsProperty, "Pins");
            _map.SetBinding(TKCustomMap.SelectedPinProperty, "SelectedPin");
            _map.SetBinding(TKCustomMap.CirclesProperty, "Circles");
            _map.SetBinding(TKCustomMap.PolylinesProperty, "Lines");
            _map.SetBinding(TKCustomMap.PolygonsProperty, "Polygons");
            _map.SetBinding(TKCustomMap.MapRegionProperty, "MapRegion");
            _map.SetBinding(TKCustomMap.TilesUrlOptionsProperty, "TilesUrlOptions");
            _map.SetBinding(TKCustomMap.MapFunctionsProperty, "MapFunctions");
            // Region changes animate, so `MapRegion` may change several times during one pan; the
            // handler below filters these by distance.
            _map.IsRegionChangeAnimated = true;

            _map.SetBinding(TKCustomMap.MapClickedCommandProperty, "MapClickedCommand");
            _map.SetBinding(TKCustomMap.MapLongPressCommandProperty, "MapLongPressCommand");
            _map.SetBinding(TKCustomMap.PinSelectedCommandProperty, "PinSelectedCommand");
            _map.SetBinding(TKCustomMap.PinDragEndCommandProperty, "DragEndCommand");
          
            // Reloads points of interest only after a large enough pan. A reload happens when the
            // haversine distance from `_prevPosition` to the new centre exceeds 70% of the region
            // radius in miles.
            _map.PropertyChanged += async (sender, e) =>
            {
                VVMMap map = (VVMMap)sender;

                //implement map center pan to load up new map pins
                if (map.MapRegion != null && e.PropertyName.Equals("MapRegion"))
                {
                    Position currentPosition = map.MapRegion.Center;
                    // The first region change only records the centre. Because the positions are
                    // then equal, no reload happens on that event.
                    if (_prevPosition.Latitude == 0)
                    {
                        _prevPosition = currentPosition;
                    }

                    //we want to compare the center of the map to where the map was before.  If past 70% of the map radius, update our POI pins to surrounding area
                    if (_prevPosition != currentPosition)
                    {
                        // Example: a region radius of 10 miles gives a threshold of 7. A pan of 8
                        // miles updates `_prevPosition` and calls `MapCenterChanged`, while a pan
                        // of 5 miles does neither, so later pans are still measured from the old
                        // centre.
                        double radius = map.MapRegion.Radius.Miles*.7;
                        //calculate haversineDistance between coordinate points
                        double distance = _vm.CalculateHaverSineDistance(_prevPosition, currentPosition);
                        if (distance > radius)
                        {
                            _prevPosition = currentPosition;
                            await _vm.MapCenterChanged(currentPosition);
                        }
                    }
                }
            };
            
            
            //grids allow for the overlay on top of the map... yuppy!
            RelativeLayout mapLayout = new RelativeLayout();

            // On Android the map fills the parent in both width and height. On iOS only the height
            // follows the parent, and the width comes from `WidthRequest`.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                {
                    mapLayout.Children.Add
                     (_map,
                        null,
                        null,
                        Constraint.RelativeToParent((parent) => {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height;
                        })
                    );
                    break;
                }
                case Device.iOS:
                {
                    ScreenInfo screenInfo = new ScreenInfo();
                    // Starting width for iOS; the orientation handler in the constructor replaces
                    // it on each rotation.
                    _map.WidthRequest = screenInfo.AppWidth;
                    mapLayout.Children.Add((_map),
                        null,
                        null,
                        null,
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height;
                        })
                        );
                    break;
                }
            }

            // The detail panel and the menu stack are added to this same cell later, so they draw
            // over the map.
            _viewGrid.AddChild(mapLayout, 1, 0);
            
            Grid backgroundWeatherGrid = new Grid();

            WeatherBar weatherBar = new WeatherBar();
            
            backgroundWeatherGrid.BackgroundColor = Color.FromHex("FF221E1F");
            backgroundWeatherGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            backgroundWeatherGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            _viewGrid.RowSpacing = 0;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // A tap anywhere on the weather strip runs the view model's `WeatherTapCommand`.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "WeatherTapCommand");
            backgroundWeatherGrid.GestureRecognizers.Add(tapGestureRecognizer);

            weatherBar.SetBinding(BindableObject.BindingContextProperty, "Weather");

            backgroundWeatherGrid.AddChild(weatherBar, 0, 0);



            //build the map pin details grid
            Grid pinDetailGridSpace = new Grid();
            pinDetailGridSpace.HeightRequest = 100;
            // Fixed at 100 units high and shifted 100 down with opacity 0, so it starts fully out
            // of sight until the first call to `AnimateDetailPanel`.
            _detailGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 100,
                Opacity = 0,
                TranslationY = 100,
            };

            _detailGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            _detailGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            POIDetailPanel pOIDetailPanel = new POIDetailPanel()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start
            };

            _detailGrid.AddChild(pOIDetailPanel, 0, 0);
            _viewGrid.AddChild(backgroundWeatherGrid, 0, 0);

            // The panel shows whichever pin is selected, as bound from the map's `SelectedPin`.
            pOIDetailPanel.SetBinding(BindableObject.BindingContextProperty, "SelectedPin");

            // The view model raises this event when `IsDetailVisible` changes; the handler reads
            // that flag to choose a direction.
            _vm.DetailPanelStateChanged += AnimateDetailPanel;
            
            _viewGrid.AddChild(_detailGrid, 1, 0);
        }

        /// <summary>
        /// Animates the slide up and slide down of the custom POI view
        /// </summary>
        /// <returns></returns>
        async Task AnimateDetailPanel()
        {
            // Order matters in both branches. Opacity is set to 1 before the panel slides up so
            // that the movement is visible, and set to 0 only after it has slid down.
            if (_vm.IsDetailVisible)
            {
                _detailGrid.Opacity = 1;
                await _detailGrid.TranslateTo(0, 0);
            }
            else
            {
                // Slides down 85 units rather than the starting 100; because opacity drops to 0
                // right after, the panel is still hidden.
                await _detailGrid.TranslateTo(0, 85);
                _detailGrid.Opacity = 0;
            }
        }
        /// <summary>
        /// Read by `BuildMenu` only at the time the menu button is created, so assigning a new
        /// command later does not change that button.
        /// </summary>
        public ICommand MenuButtonTapCommand
        {
            get
            {
                return _menuButtonTapCommand;
            }
            set
            {
                _menuButtonTapCommand = value;
                OnPropertyChanged("MenuTapCommand");
            }
        }
        private ICommand _menuButtonTapCommand;

        private void BuildMenu()
        {
            Button button = new Button();

            // Each button sends its `POIType` to the view model's `MenuTapCommand`. All start
            // hidden and are shown only while the menu is open or animating.
            DropButtons = new ToggleButton[]
            {
                new ToggleButton{CheckedImage = "barHighlighted.png", UnCheckedImage ="bar.png", Padding = new Thickness(0,8,8,0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = _vm.MenuTapCommand , CommandParameter = POIType.Bar, IsVisible =false, Checked = false},
                new ToggleButton{CheckedImage = "restaurantHighlighted.png", UnCheckedImage ="restaurant.png", Padding = new Thickness(0,8,8,0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = _vm.MenuTapCommand, CommandParameter = POIType.Restaurant, IsVisible =false, Checked = false},
                new ToggleButton{CheckedImage = "fishingHighlighted.png", UnCheckedImage ="fishing.png", Padding = new Thickness(0,8,8,0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = _vm.MenuTapCommand, CommandParameter = POIType.Bait, IsVisible =false, Checked = false},
                new ToggleButton{CheckedImage = "gas_stationHighlighted.png", UnCheckedImage ="gas_station.png", Padding = new Thickness(0,8,8,0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = _vm.MenuTapCommand, CommandParameter = POIType.Fuel, IsVisible =false, Checked = false},
                new ToggleButton{CheckedImage = "marinaHighlighted.png", UnCheckedImage ="marina.png", Padding = new Thickness(0,8,8,0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = _vm.MenuTapCommand, CommandParameter = POIType.Marina, IsVisible =false, Checked = false},
                new ToggleButton{CheckedImage = "locator_opened_White.png", UnCheckedImage ="locator_closed_White.png", Padding = new Thickness(0,8,8,0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = _vm.MenuTapCommand, CommandParameter = POIType.Dealer, IsVisible =false, Checked = false },
            };


            for (int i = 0; i < DropButtons.Length; i++)
            {
            }

            // Tapping this toggle runs `OnMenuButtonTap` through the command set in `SetCommands`.
            menubutton = new ToggleButton { CheckedImage = "menu_opened.png", UnCheckedImage = "menu_closed.png", Padding = new Thickness(0, 8, 6, 0), WidthRequest = 44, HeightRequest = 44, BackgroundColor = Color.Transparent, Command = MenuButtonTapCommand, InputTransparent=false, IsEnabled =true, Checked = false};

            absoluteLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            foreach (ToggleButton dbuttons in DropButtons)
            {
                absoluteLayout.Children.Add(dbuttons);
                AbsoluteLayout.SetLayoutFlags(dbuttons, AbsoluteLayoutFlags.PositionProportional);
            }

            absoluteLayout.Children.Add(menubutton);
            AbsoluteLayout.SetLayoutFlags(menubutton, AbsoluteLayoutFlags.PositionProportional);
            

            // Build the StackLayout
            StackLayout st = new StackLayout { Children = { absoluteLayout}, WidthRequest = 63, HeightRequest = 50, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, Padding = new Thickness(0, 45, 0, 0) };
            // The stack starts 63 by 50 with 45 units of top padding at the end of row 1.
            // `ExpandContractMenu` enlarges it to 350 in one direction so the moving buttons have
            // room.
            this.st = st;
            _viewGrid.AddChild(st, 1,0);
        }
        public void OnMenuButtonTap()
        {
            // The whole handler runs only when the tap lock is acquired, and the lock is released
            // at the end in both paths.
            if (this.AcquireTapLock())
            {
                MetricsManager.TrackEvent(eEventCategory.User, "User Action", new Dictionary<string, string>() { { "Action", "Map Menu Tapped" } });
                if (!this._IsAnimating)
                {
                    this.isCurrentPage = true;
                    // Any orientation state other than "LandscapeState" is handled as portrait.
                    bool isLandscape = MainNavigationPage.OrientationState == "LandscapeState";

                    // After a rotation the current state is the new orientation, so it is inverted
                    // to close the menu along the axis it was opened on.
                    this.ExpandContractMenu(
                        _isOrientationChanging ? 
                            !isLandscape : isLandscape);

                    _isOrientationChanging = false;
                }

                this.ReleaseTapLock();
            }
        }
        
        /// <summary>
        /// Starts one open or close animation. Which one runs depends on `delta`, and `_isMenuOpen`
        /// is flipped only on the timer's final tick.
        /// </summary>
        private void ExpandContractMenu(bool isLandscape)
        {
            this._IsAnimating = true;
            this.menubutton.IsEnabled = false;

            // Only when opening: the stack grows to 350 (width in landscape, height in portrait)
            // and the buttons become visible before they start to move.
            if (this._isMenuOpen == false)
            {
                if (isLandscape)
                    st.WidthRequest = 350;
                else
                    st.HeightRequest = 350;

                foreach (ToggleButton buttons in DropButtons)
                {
                    buttons.IsVisible = true;
                }
            }

            // Skips starting a timer if one is already running; `_IsAnimating` and the disabled
            // menu button still keep their new values.
            if (!this.okMove)
            {
                this.okMove = true;
                // Toggles the animation direction. The first call sets it to 0 (open), the next to
                // 0.25 (close), and so on.
                delta = delta == 0 ? frac : 0;
                seconds = 0;
                offset = 0;
                beginTime = DateTime.Now;

                // Runs about every 1/60 s. Returning true keeps the timer running and returning
                // false stops it, which only the final else branch does.
                Device.StartTimer(TimeSpan.FromSeconds(1.0 / 60), () =>
                {
                    if (this.okMove && seconds < frac)
                    {
                        if (TypeMenu == "Dropdown")
                        {
                            // Elapsed time is capped at `frac`. The tick that reaches 0.25 still
                            // lays out the final positions, and the next tick goes to the else
                            // branch.
                            seconds = Math.Min((DateTime.Now - beginTime).TotalSeconds, frac);
                            offset = (seconds + delta);
                            double sizer;

                            // With offset 0, sin(-π/2) = -1 gives sizer 0. With offset 0.25,
                            // sin(π/2) = 1 gives sizer 2/2.25 ≈ 0.889 in portrait or 0.444 in
                            // landscape. With offset 0.5, sizer is back to 0. Opening therefore
                            // spreads the buttons out and closing gathers them in.
                            if (isLandscape)
                                sizer = ((Math.Sin(4 * Math.PI * (this.offset - 0.125)) + 1.0) / 4.5);
                            else
                                sizer = ((Math.Sin(4 * Math.PI * (this.offset - 0.125)) + 1.0) / 2.25);

                            if (!isLandscape)
                            {
                                // Portrait: each button's proportional Y is sizer × (1 − (i/6 −
                                // 0.1)). When the menu is fully open (sizer 0.889), button 0 sits
                                // at about 0.978 and button 5 at about 0.237.
                                for (int i = 0; i < DropButtons.Length; i++)
                                {
                                    float each = 1.0f / (DropButtons.Length);
                                    this.each = (i * each) - 0.1f;
                                    this.eachinv = Math.Abs(this.each - DropButtons.Length);
                                    
                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.Android:
                                        {
                                            AbsoluteLayout.SetLayoutBounds(DropButtons[i], new Rectangle(1-(0), ((sizer) - (this.each * sizer)), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                                            break;
                                        }
                                        case Device.iOS:
                                        {
                                            // On iOS a sizer of exactly 0 places the button at
                                            // proportional Y 2 instead of 0.
                                            AbsoluteLayout.SetLayoutBounds(DropButtons[i], new Rectangle(1, sizer == 0 ? 2 : ((sizer) - (this.each * sizer)), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                                            break;
                                        }
                                    }
                                }
                            }

                            if (isLandscape)
                            {
                                for (int i = 0; i < DropButtons.Length; i++)
                                {
                                    float each = 1.0f / (DropButtons.Length);
                                    this.each = (i * each) - 0.1f;
                                    this.eachinv = Math.Abs(this.each - DropButtons.Length);

                                    // Landscape: X is 1 − 2 × sizer × (1 − (i/6 − 0.1)). When
                                    // fully open (sizer 0.444), button 0 sits at about 0.022 and
                                    // button 5 at about 0.763, with every button on the top edge.
                                    AbsoluteLayout.SetLayoutBounds(DropButtons[i], new Rectangle(1-(2 * (sizer - (this.each * sizer))),0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                                }
                            }
                        }
                        // `isCurrentPage` is true during the animation, so the timer keeps
                        // running.
                        return isCurrentPage;
                    }
                    else
                    {
                        // Final tick: sets the menu's new state, shrinks the stack back to 50 and
                        // hides the buttons after a close, then clears all animation flags and
                        // stops the timer.
                        if (this._IsAnimating)
                        {
                            if (this._isMenuOpen)
                            {
                                if (isLandscape)
                                    st.WidthRequest = 50;
                                else
                                    st.HeightRequest = 50;

                                this._isMenuOpen = false;
                                foreach (ToggleButton buttons in DropButtons)
                                {
                                    buttons.IsVisible = false;
                                }
                            }
                            else
                            {
                                this._isMenuOpen = true;
                            }
                        }
                        // Clearing these flags lets `ExpandContractMenu` start a new timer and
                        // lets the menu button accept taps again.
                        this.okMove = false;
                        this._IsAnimating = false;
                        this.menubutton.IsEnabled = true;
                        isCurrentPage = false;
                        return isCurrentPage;
                    }
                });
            }
        }

        /// <summary>
        /// Sets the starting layout: the drop buttons sit at proportional Y −1, above the visible
        /// area, and the menu button sits at the top right (1, 0).
        /// </summary>
        private void MakeMenu()
        {
            isCurrentPage = true;
            beginTime = DateTime.Now;
            for (int i = 0; i < DropButtons.Length; i++)
            {
                AbsoluteLayout.SetLayoutBounds(DropButtons[i], new Rectangle(1, -1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }
            AbsoluteLayout.SetLayoutBounds(menubutton, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }
    }
}
