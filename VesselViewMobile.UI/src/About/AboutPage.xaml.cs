/*
 * Hosts the About screen around one view model kept for the page's lifetime. The view is built in
 * the constructor and rebuilt in OnAppearing whenever Content was cleared, which OnDisappearing
 * does before forcing a garbage collection, so each return to the page gets a fresh AboutView
 * bound to the same view model.
 */
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.About
{
    public class AboutPage : Xamarin.Forms.ContentPage
    {
        readonly AboutViewModel _vm;
        public AboutPage()
        {
            _vm = new AboutViewModel();
            BindingContext = _vm;

            BackgroundColor = Color.Black;

            BuildUI();
            On<iOS>().SetUseSafeArea(true);
        }

        void BuildUI()
        {
            var view = new AboutView(_vm)
            {
                BindingContext = BindingContext,
                BackgroundColor = Color.Black
            };

            Content = view;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MetricsManager.TrackEvent(eEventCategory.Display, "Application Info Page");

            if (Content == null)
            {
                BuildUI();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Content = null;
            System.GC.Collect();
        }
    }
}
