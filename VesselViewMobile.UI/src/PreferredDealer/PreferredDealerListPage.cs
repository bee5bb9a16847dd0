/*
 * Page that hosts a PreferredDealerListView bound to the given view model, building it in the
 * constructor and calling the view model's Page_Appearing each time the page appears. On
 * disappearing it disposes the view, clears Content and forces a garbage collection.
 */
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class PreferredDealerListPage : ContentPage
    {
        private readonly PreferredDealerListViewModel _vm;
        private PreferredDealerListView _preferredDealerListView;

        public PreferredDealerListPage(PreferredDealerListViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            BackgroundColor = Color.Black;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            BuildUI();
        }

        private void BuildUI()
        {
            _preferredDealerListView = new PreferredDealerListView(_vm)
            {
                BindingContext = BindingContext,
                BackgroundColor = Color.Black
            };
            Content = _preferredDealerListView;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Content is null only after OnDisappearing, so a return to the page builds a fresh
            // view.
            if(Content == null)
                BuildUI();
            await _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _preferredDealerListView.Dispose();
            Content = null;
            System.GC.Collect();
        }
    }
}
