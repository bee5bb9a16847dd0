/*
 * Shows blocked faults using a view model that is passed in rather than created here. The view
 * model is bound to a black content view. OnAppearing rebuilds the content if it was released,
 * logs a metrics event and calls Page_Appearing on the view model. OnDisappearing skips all
 * teardown when the last page on the stack is a FaultDetailPage. Otherwise it drops the content
 * and requests a garbage collection, and makes no disappearing call to the view model.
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
    public class BlockedFaultsListPage : ContentPage
    {
        BlockedFaultsListViewModel _vm;     

        public BlockedFaultsListPage(BlockedFaultsListViewModel vm)
        {
            _vm = vm;

            BindingContext = _vm;            

            BackgroundColor = Color.Black;

            // Build the Page UI
            BuildUI();

            this.On<iOS>().SetUseSafeArea(true);
        }

        void BuildUI()
        {
            var view = new BlockedFaultsListView { BindingContext = BindingContext, BackgroundColor = Color.Black };
            Content = view;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Content == null)
            {
                BuildUI();
            }

            MetricsManager.TrackEvent(eEventCategory.Faults, "Blocked Faults Page", null);

            _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            var lastPage = Navigation.NavigationStack.LastOrDefault();
            if (lastPage is FaultDetailPage)
            {
                return;
            }
            else
            {
                base.OnDisappearing();
                // Releasing the view here is why OnAppearing checks whether Content is null before
                // building it again.
                Content = null;
                System.GC.Collect();
            }
        }
    }
}
