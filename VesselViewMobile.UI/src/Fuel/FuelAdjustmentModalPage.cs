/*
 * Shows a popup for adjusting fuel. The view model builds the content view, and the page shares
 * its own binding context with that view. Each time the popup appears, it logs a metrics event and
 * passes the offline flag to the view model. It then reattaches the content if it was dropped and,
 * after a short delay, focuses the entry named FuelEntry. On disappearing the content is cleared
 * and a garbage collection is forced, so the next appearance has to reattach it.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using VesselViewMobile.Core.AppCenter;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelAdjustmentModalPage : PopupPage
    {
        private FuelAdjustmentModalViewModel _vm = null;
        private bool _offLineView;

        public FuelAdjustmentModalPage(bool offLineView = false)
        {
            _vm = new FuelAdjustmentModalViewModel(new FuelAdjustmentModalView());
            BindingContext = _vm;
            // Tapping the dimmed background outside the popup does not close it.
            CloseWhenBackgroundIsClicked = false;
            _offLineView = offLineView;
            BuildUI();

        }

        void BuildUI()
        {
            var view = _vm.ContentView;
            view.BindingContext = BindingContext;
            // Set content for the page.
            Content = view;
            BackgroundColor = Color.FromHex("#80221E1F");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MetricsManager.TrackEvent(eEventCategory.UserAction, "Fuel Adjustment Page", null);

            // The offline flag reaches the view model on every appearance, not just once at
            // construction.
            _vm.Page_Appearing(_offLineView);

            // Content is null only after an earlier OnDisappearing, so this reattaches the view on
            // reuse.
            if (Content == null)
                BuildUI();

            // Put focus onto the fuel entry.
            Task.Run(async () =>
            {
                // The delay gives the content time to render before focusing; Focus must then run
                // on the main thread because Task.Run continues on a pool thread.
                await Task.Delay(250);
                var view = Content.FindByName<Entry>("FuelEntry");
                Device.BeginInvokeOnMainThread(() => 
                {                    
                    view.Focus();

                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing Content here is what the null check in OnAppearing relies on.
            Content = null;
            GC.Collect();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

    }
}
