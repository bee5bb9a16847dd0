/*
 * Hosts a fuel calculations view that shares the page's view model as its binding context, on
 * black. The view tree is discarded when the page disappears and rebuilt when it appears again.
 */
using System;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.Fuel
{
    public partial class FuelCalculationsPage : ContentPage
    {
        FuelDetailViewModel _vm;
       
        public FuelCalculationsPage(FuelDetailViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            BuildUI();
        }
       
        private void BuildUI()
        {

            var detail = new FuelCalculationsView
            {
                BindingContext = BindingContext
            };

            detail.BackgroundColor = Color.Black;

            Content = detail;
            // The page background copies the view's, so any area the view leaves uncovered is also
            // black.
            BackgroundColor = detail.BackgroundColor;

            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MetricsManager.TrackEvent(eEventCategory.FuelCalculations, "Fuel Calculations Page");

            // Content is null after a previous disappearance, so returning to the page rebuilds
            // the view with the same view model.
            if (Content == null)
            {
              BuildUI();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Drops the view tree while the page is hidden and forces a garbage collection;
            // OnAppearing rebuilds it.
            Content = null;
            GC.Collect();
        }
    }
}
