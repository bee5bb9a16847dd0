/*
 * Hosts the AIS screen: the constructor creates the view model and makes it the binding context,
 * but the view itself is built lazily in OnAppearing and torn down in OnDisappearing. Tearing down
 * clears Content and disposes the view, which removes its orientation subscription, then forces a
 * garbage collection.
 */
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.AIS
{
    public class AISPage : Xamarin.Forms.ContentPage
    {
        AISViewModel _vm;
        AISView _view;
        public AISPage()
        {
            _vm = new AISViewModel();
            BindingContext = _vm;

            BackgroundColor = Color.Black;
            On<iOS>().SetUseSafeArea(true);
        }

        void BuildUI()
        {
            if (_view != null)
            {
                _view.Dispose();
                _view = null;
            }

            _view = new AISView();
            _view.BindingContext = BindingContext;

            Content = _view;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MetricsManager.TrackEvent(eEventCategory.Display, "AIS Page");

            // Content is null on first appearance and after every disappearance, so a fresh
            // AISView is built each time the page returns.
            if (Content == null)
            {
                BuildUI();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Content = null;
            if (_view != null)
            {
                _view.Dispose();
                _view = null;
            }

            System.GC.Collect();
        }
    }
}
