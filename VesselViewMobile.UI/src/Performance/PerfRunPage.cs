/*
 * Hosts a PerfRunView bound to a PerfRunViewModel on a black page that uses the iOS safe area.
 * Leaving the page stops the view model's performance run and drops the content. Coming back
 * rebuilds both, then starts the location service if it is not running and requests a location
 * update.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Location;

namespace VesselViewMobile.UI.Features.Performance
{
    public class PerfRunPage : ContentPage
    {
        PerfRunViewModel _vm;

        public PerfRunPage()
        {
            _vm = new PerfRunViewModel();
            BindingContext = _vm;
            BackgroundColor = Color.Black;
            On<iOS>().SetUseSafeArea(true);
            BuildUI();
        }

        void BuildUI()
        {
            var perfRunView = new PerfRunView(_vm);

            Content = perfRunView;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Content == null)
            {
                // StopPerformance in OnDisappearing dropped the GPS subscription; a new view model
                // subscribes again and keeps the chosen target speed.
                _vm = new PerfRunViewModel { SpeedThreshold = _vm.SpeedThreshold };
                BindingContext = _vm;
                BuildUI();
            }
            MetricsManager.TrackEvent(eEventCategory.Performance, "Performance Page");
            var loc = DependencyService.Get<ILocationService>();
            if (!loc.IsLocationStarted)
            {
                await loc.StartLocationService(TimeSpan.FromMilliseconds(1000), 1, true);  //For some reason locaiton services die on NS.ExceptionError for the Performance Page
            }
            // The update is requested on every appearance, whether or not the service was just
            // started.
            await loc.RequestLocationUpdate();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.StopPerformance();
            // A null Content is the signal OnAppearing uses to build a new view model and view.
            Content = null;
            GC.Collect();
        }
    }
}
