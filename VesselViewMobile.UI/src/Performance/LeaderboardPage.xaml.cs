/*
 * Shows a leaderboard of holeshot runs for one target speed, bound to the view model passed into
 * the constructor. On construction it marks the matching speed tab, prepares a confetti web view
 * when the view model flags a new best, and puts fifteen date, time and unit elements into the
 * current orientation state, then follows later orientation messages from MessagingCenter. On
 * appearing it shows either a congratulations popup or, once, a too-slow popup whose Yes answer
 * swaps in a new run page. On disappearing it tears down its content unless a detail view is on
 * top, and Dispose drops the orientation subscription.
 */
using VesselViewMobile.Core;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Controls.Web;
using VesselViewMobile.UI.Features.Settings;
using VesselViewMobile.UI.Navigation;
using GenericDataAccess.Performance;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Toasts.Forms.Plugin.Abstractions;
using VesselViewMobile.Core.Audio;
using Xamarin.Forms;


namespace VesselViewMobile.UI.Features.Performance
{
    public partial class LeaderboardPage : ContentPage
    {
        /// <summary>
        /// Shared with the XAML as BindingContext; its Confetti and TooSlow flags decide which
        /// popup OnAppearing shows.
        /// </summary>
        private LeaderboardViewModel _vm;
        IAudioService _audio;

        /// <summary>
        /// Read once in the constructor, so a sound setting changed while this page is alive has no
        /// effect here.
        /// </summary>
        bool _isSoundEnabled;

        public LeaderboardPage(LeaderboardViewModel vm)
        {
            InitializeComponent();

            _vm = vm;
            
            // With a new entry the tab is chosen from the last run's speed as text, otherwise the
            // "0-20" tab; EnableTargetSpeed matches this by substring of the tab text.
            EnableTargetSpeed(_vm.HasNewEntry ? _vm.LastRun.Speed.ToString() : "0-20");

            BindingContext = vm;

            // If it is a new highscore show the confetti webview
            if (vm.Confetti)
            {
                BuildWebView();
            }
        
            // NewInstance gives this page its own audio service, which OnDisappearing later sets
            // to null.
            _audio = DependencyService.Get<IAudioService>(DependencyFetchTarget.NewInstance);
            _isSoundEnabled = DependencyService.Get<IUserSettings>().IsSoundEnabled;

            // Handle device orientation changes
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                // The message argument is a visual state name, applied the same way as the initial
                // MainNavigationPage.OrientationState below.
                OnOrientationChanged(arg);
            });

            // Set intial orientation state
            VisualStateManager.GoToState(DateLayout1, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeLayout1, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeUOM1, MainNavigationPage.OrientationState);

            VisualStateManager.GoToState(DateLayout2, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeLayout2, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeUOM2, MainNavigationPage.OrientationState);

            VisualStateManager.GoToState(DateLayout3, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeLayout3, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeUOM3, MainNavigationPage.OrientationState);

            VisualStateManager.GoToState(DateLayout4, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeLayout4, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeUOM4, MainNavigationPage.OrientationState);

            VisualStateManager.GoToState(DateLayout5, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeLayout5, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(TimeUOM5, MainNavigationPage.OrientationState);

        }

        /// <summary>
        /// Touches the same fifteen elements (five rows of date layout, time layout and time unit)
        /// as the constructor; a row added to the XAML needs a line in both places.
        /// </summary>
        private void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState(DateLayout1, state);
            VisualStateManager.GoToState(TimeLayout1, state);
            VisualStateManager.GoToState(TimeUOM1, state);

            VisualStateManager.GoToState(DateLayout2, state);
            VisualStateManager.GoToState(TimeLayout2, state);
            VisualStateManager.GoToState(TimeUOM2, state);

            VisualStateManager.GoToState(DateLayout3, state);
            VisualStateManager.GoToState(TimeLayout3, state);
            VisualStateManager.GoToState(TimeUOM3, state);

            VisualStateManager.GoToState(DateLayout4, state);
            VisualStateManager.GoToState(TimeLayout4, state);
            VisualStateManager.GoToState(TimeUOM4, state);

            VisualStateManager.GoToState(DateLayout5, state);
            VisualStateManager.GoToState(TimeLayout5, state);
            VisualStateManager.GoToState(TimeUOM5, state);
        }

        public void Dispose()
        {
            // Stops orientation messages from reaching this page.
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }

        void BuildWebView()
        {
            // Transparent so the page stays visible behind the confetti image.
            ConfettiView.BackgroundColor = Color.Transparent;

            var html = new HtmlWebViewSource();

            html.Html = @"<html>
            <head>
            </head>
            <body>
            <div style = ""position:fixed; top: -50%; left: -50%; width: 200%; height: 200%"" >
            <img src = ""Confetti.gif"" style = ""position:absolute; top:0; left:0; right:0; bottom:0; margin: auto; min-width: 50%; min-height: 50%"" />
            </div >
            </body >
            </html>";
            // Point the WebView to html file
            html.BaseUrl = DependencyService.Get<IBaseUrl>().Get();

            ConfettiView.Source = html;
        }
          
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Returning here keeps the too-slow popup from showing together with the
            // congratulations popup.
            if (_vm.Confetti)
            {
                Confetti();
                return;
            }

            if (_vm.TooSlow)
            {
                // Cleared before the popup is shown so it appears only once, even if the page
                // appears again.
                _vm.TooSlow = false;
                TooSlow();
            }
        }

        async void Confetti()
        {
            if (_isSoundEnabled)
            {
                _audio.PlaySound(eAudioFile.Success);
            }

		    // The OK callback clears Confetti, so the congratulations popup stops once the user
		    // dismisses it.
		    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Congratulations,
				AppResources.NewBestTime,
				AppResources.OK,
				() => { _vm.Confetti = false; }));
        }

        async void TooSlow()
        {
            if (_isSoundEnabled)
            {
                _audio.PlaySound(eAudioFile.Alert);
            }

            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.TooSlow,
            AppResources.YouDidntMakeTheTop3,
            AppResources.Yes,
            async () => {
                // Yes replaces the top page with a new PerfRunPage: with the stack [Home,
                // Leaderboard], n is 1, the insert gives [Home, PerfRunPage, Leaderboard] and the
                // pop leaves [Home, PerfRunPage]. No passes a null callback.
                int n = 0;
                // To get the last item in the list
                n = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                // To insert it before the last item in the list
                Application.Current.MainPage.Navigation.InsertPageBefore(new PerfRunPage(), Application.Current.MainPage.Navigation.NavigationStack[n]);
                // To delete the last item in the list
                await Application.Current.MainPage.Navigation.PopAsync();
            }, AppResources.No, null));
        }

        protected override void OnDisappearing()
        {
            var currentPage = Navigation.NavigationStack.LastOrDefault();

            // When the page now on top shows a PerfDetailView, teardown is skipped so this page
            // keeps its content and audio for the return.
            if (currentPage is ContentPage && ((ContentPage)currentPage).Content is PerfDetailView)
            {
                return;
            }
            
            base.OnDisappearing();
            _audio = null;
            _vm.OnDisappearing();
            // After this the page has no content and no audio service, so it cannot be shown
            // again.
            Content = null;

            GC.Collect();
        }

        void OnHoleshotOptionSelected(object sender, EventArgs e)
        {
            // Only ContentView senders carry the ClassId used to pick the speed.
            if (!(sender is ContentView))
                return;

            var cv = sender as ContentView;
            _vm.Confetti = false;
            _vm.TooSlow = false;
            // All run data and highlights are cleared before loading, so rows from the other speed
            // are not shown while the new runs load.
            _vm.Run1 = _vm.Run2 = _vm.Run3 = _vm.LastRun = _vm.PreviousRun = null;
            _vm.Run1Highlight = _vm.Run2Highlight = _vm.Run3Highlight = false;

            // ClassId "0-20" loads the 20 set; any other ClassId loads 30.
            _vm.LoadHoleshotRuns(cv.ClassId == "0-20" ? 20 : 30, null, true);

            EnableTargetSpeed(cv.ClassId);
        }

        /// <summary>
        /// Reset the buttons in thespeed containers and highlight the relative button
        /// </summary>
        /// <param name="selectedSpeed">Speed of the runs</param>
        private void EnableTargetSpeed(string selectedSpeed)
        {
            // Only children whose exact type is TabButton are considered; subclasses of TabButton
            // are skipped.
            foreach (var child in leaderboard_Speed.Children.Where(x => x.GetType() == typeof(TabButton)))
            {
                var tabButton = (TabButton)child;

                // A tab becomes current when its text contains selectedSpeed, so more than one tab
                // can be marked if their texts share that substring.
                if (!tabButton.Text.Contains(selectedSpeed))
                {
                    tabButton.IsCurrentTab = false;
                }
                else
                {
                    tabButton.IsCurrentTab = true;
                }
            }
        }
    }
}
