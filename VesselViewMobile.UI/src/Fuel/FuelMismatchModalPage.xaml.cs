/*
 * Popup page that shows the fuel mismatch view, bound to the fuel detail view model given to the
 * constructor.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelMismatchModalPage : PopupPage
    {
        private FuelDetailViewModel _vm;

        public FuelMismatchModalPage( FuelDetailViewModel vm )
        {
            _vm = vm;

            this.Content = new FuelMismatchView();
            // The view inherits this binding context from the page, so it is not set on the view
            // itself.
            BindingContext = _vm;
        }

    }
}
