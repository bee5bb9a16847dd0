/*
 * Hosts the device-scan view on a black, safe-area page and ties the view model's scanning to the
 * page's visibility. Appearing starts a scan; disappearing stops it, unsubscribes the view model
 * from messages, drops the content and forces a garbage collection. A null Content on the next
 * appearance triggers a rebuild with a fresh view model before scanning resumes.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Module
{
    public class ScanForDevicePage : ContentPage
    {
        private ScanForDeviceViewModel _vm;

        public ScanForDevicePage()
        {
            _vm = new ScanForDeviceViewModel();
            BindingContext = _vm;

            BuildUI();

            BackgroundColor = Color.Black;
            On<iOS>().SetUseSafeArea(true);
        }

        private void BuildUI()
        {
            // The view shares the page's binding context, so BindingContext must be set before
            // this runs.
            var scanDeviceView = new ScanForDeviceView
            {
                BindingContext = BindingContext,
                BackgroundColor = Color.Black
            };

            Content = scanDeviceView;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Content == null)
            {
                // OnDisappearing unsubscribed the old view model; a new one subscribes again.
                _vm = new ScanForDeviceViewModel();
                BindingContext = _vm;
                BuildUI();
            }
            
            await _vm.StartScan();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _vm.StopScan();
            _vm.UnsubscribeFromMessages();

            // Null content marks the page as torn down, which OnAppearing checks before
            // rebuilding.
            Content = null;
            GC.Collect();
        }
    }
}
