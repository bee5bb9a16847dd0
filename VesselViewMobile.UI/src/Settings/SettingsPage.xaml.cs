/*
 * Shows the settings screen: it wraps a SettingsView in a black page that uses the iOS safe area.
 * It binds to a SettingsViewModel built with this page, and forwards the page's appearing and
 * disappearing events to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using VesselViewMobile.Shared.Device;
using VesselViewMobile.Core.AppCenter;

namespace VesselViewMobile.UI.Features.Settings
{
    public partial class SettingsPage : ContentPage
    {
        SettingsViewModel _vm;

        public SettingsPage()
        {
            _vm = new SettingsViewModel(this);
            BindingContext = _vm;

            BuildUI();

            // iOS X safe area
            On<iOS>().SetUseSafeArea(true);

            BackgroundColor = Color.Black;
        }

        void BuildUI()
        {
            SettingsView _settingsView = new SettingsView();

            Content = _settingsView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The page view is tracked before the view model's Appearing hook runs, while
            // OnDisappearing notifies the view model before calling the base method.
            MetricsManager.TrackEvent(eEventCategory.Page, "Settings Page");

            _vm.Appearing();
        }

        protected override void OnDisappearing()
        {
            _vm.Disappearing();

            base.OnDisappearing();
        }
    }
}
