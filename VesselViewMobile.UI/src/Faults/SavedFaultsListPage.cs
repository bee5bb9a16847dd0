using System;
using System.Linq;
using Plugin.Toasts;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Shared.BLE;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using VesselViewMobile.UI.ViewModels;

namespace VesselViewMobile.UI.Features.Faults
{
    /// <summary>
    /// Hosts one of two list views, picked from the BLE connection state when the UI is built.
    /// </summary>
    internal class SavedFaultsListPage : ContentPage
    {
        private readonly SavedFaultsListViewModel _vm;
        
        public SavedFaultsListPage(SavedFaultsListViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;

			BackgroundColor = Color.Black;

			// Built here and rebuilt in OnAppearing after OnDisappearing has cleared Content.
			BuildUI();

            // For whatever reason, the safe area does not work as expected when using a NavBar. This tells iOS
            // to let the app know where the safe area is and to account for it.
            this.On<iOS>().SetUseSafeArea(true);
        }

        private void BuildUI()
        {
            ContentView view;

            // If we're connected to a module, display the connected list view, otherwise use the standard one
            if (DependencyService.Get<IBLEDeviceService>().IsModuleConnected)
            {
                view = new SavedFaultsView_Connected();
            }
            else
            {
                view = new SavedFaultsListView();
            }

            // Both views share the page's view model, so they bind to the same data.
            view.BindingContext = BindingContext;
            view.BackgroundColor = Color.Black;

            Content = view;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If we're refreshed the view and don't have a content view, rebuild it
            if (Content == null)
            {
                BuildUI();
            }

            MetricsManager.TrackEvent(eEventCategory.PageView, "Observed Faults Page");

            _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            // As we're using MVVM, the view model is responsible for wiping itself out, its collections etc
            // When it is disappearing, it should handle that itself. If we're appearing because we've moved
            // to the detail page, we don't want to handle this. Unfortunately, we don't really have a great
            // way to ensure these don't happen, so we're going to ensure that if the last page is the detail
            // page, we don't do anything. This may be a mistake in the long run, but I think it creates the
            // cleanest and easiest to read code.
            if (Navigation.NavigationStack.LastOrDefault() is FaultDetailPage) return;

            base.OnDisappearing();

            // Free up some resources
            Content = null;

            GC.Collect();

            _vm?.Page_Disappearing();
        }
    }
}
