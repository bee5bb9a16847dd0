/*
 * Hosts the sync detail view in a page that creates one SyncDetailViewModel and keeps it for its
 * whole life. The page and each SyncDetailView it builds share that model as their binding
 * context. On disappearing, the page unsubscribes the model's messages and drops its content.
 */
using System;
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.Sync
{
    public class SyncDetailPage : ContentPage
    {
        SyncDetailViewModel _vm;
        public SyncDetailPage()
        {
            _vm = new SyncDetailViewModel();
            BindingContext = _vm;

            BuildUI();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            BackgroundColor = Xamarin.Forms.Color.Black;
        }

        private void BuildUI()
        {
            var v = new SyncDetailView();
            v.BindingContext = BindingContext;
            Content = v;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Content is null only after OnDisappearing, so the view is rebuilt on return and
            // bound to the same model.
            if (Content == null)
            {
                BuildUI();
            }

            MetricsManager.TrackEvent(Core.AppCenter.eEventCategory.NAVIGATION,
                "Sync Detail Page", null);
        }

        protected override void OnDisappearing()
        {
            _vm.UnsubscribeAllMessages();

            base.OnDisappearing();

            Content = null;
            GC.Collect();
        }
    }
}
