/*
 * Hosts the fault detail screen: a FaultDetailViewModel built from one DisplayFault becomes the
 * binding context of a FaultDetailView, on a black background kept inside the iOS safe area. The
 * view is dropped and a garbage collection forced when the page disappears, so OnAppearing
 * rebuilds it whenever Content is null and logs a view event each time.
 */
namespace VesselViewMobile.UI.Features.Faults
{
    using System;
    using VesselViewMobile.Core.AppCenter;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

    public class FaultDetailPage : ContentPage
    {
        private FaultDetailViewModel _vm;

        public FaultDetailPage(DisplayFault fault)
        {
            _vm = new FaultDetailViewModel(fault);

            BindingContext = _vm;
            BackgroundColor = Color.Black;
            BuildUI();
            On<iOS>().SetUseSafeArea(true);
        }

        private void BuildUI()
        {
            var detailView = new FaultDetailView();
            detailView.BindingContext = BindingContext;
            detailView.BackgroundColor = Color.Black;
            Content = detailView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Content == null)
            {
                BuildUI();
            }
            MetricsManager.TrackEvent(eEventCategory.View, "Fault Detail Page");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Content = null;
            GC.Collect();
        }
    }
}
