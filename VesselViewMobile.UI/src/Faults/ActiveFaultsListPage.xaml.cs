/*
 * Shows the active faults for one engine. The constructor creates a view model for the engine id,
 * binds it, and builds a black content view that shares that binding context. OnAppearing rebuilds
 * the content if it was released, records a metrics event and calls Page_Appearing on the view
 * model. OnDisappearing does nothing when the last page on the navigation stack is a
 * FaultDetailPage. Otherwise it drops the content, requests a garbage collection and calls
 * Page_Disappearing on the view model.
 */
using System.Linq;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using System.Net.Http;

namespace VesselViewMobile.UI.Features.Faults
{
    public class ActiveFaultsListPage : ContentPage
    {
        ActiveFaultsListViewModel _vm;

        public ActiveFaultsListPage(int engId) 
        {
            _vm = new ActiveFaultsListViewModel(engId);
          
             BindingContext = _vm;

            BackgroundColor = Color.Black;

            // Build the Page UI
            BuildUI();

            this.On<iOS>().SetUseSafeArea(true);
        }

        void BuildUI()             
        {           
            var view = new ActiveFaultsListView { BindingContext = BindingContext, BackgroundColor = Color.Black};
            Content = view;        
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing sets Content to null, so coming back to this page has to build the
            // view again.
            if (Content == null)
            {
                BuildUI();
            }

            MetricsManager.TrackEvent(eEventCategory.Faults, "Active Faults Page", null);

            _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            var lastPage = Navigation.NavigationStack.LastOrDefault();
            // Opening a fault's detail page leaves this page in the stack. Returning early keeps
            // the list view and the view model's message subscriptions for the trip back, and
            // base.OnDisappearing is skipped too.
            if (lastPage is FaultDetailPage)
            {
                return;
            }
            else
            {
                base.OnDisappearing();
                Content = null;
                System.GC.Collect();
                _vm.Page_Disappearing();
            }
        }
    }
}
