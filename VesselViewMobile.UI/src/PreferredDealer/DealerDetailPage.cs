/*
 * Hosts the dealer detail view on a page that shares one view model with it. The view is built in
 * the constructor and rebuilt on appearing whenever the content was cleared. Each appearing also
 * asks the view model to fetch dealer info, and each disappearing disposes the view and drops the
 * content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class DealerDetailPage : ContentPage
    {
        private DealerDetailViewModel _vm;
        private DealerDetailView _dealerDetailView;

        public DealerDetailPage(DealerDetailViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            // The same translucent black is applied again in BuildUI, so a rebuilt page keeps it.
            BackgroundColor = Color.FromHex("cc000000");
            this.On<iOS>().SetUseSafeArea(true);
            BuildUI();
        }

        private async void BuildUI()
        {
            _dealerDetailView = new DealerDetailView(_vm);
            _dealerDetailView.BindingContext = BindingContext;

            BackgroundColor = Color.FromHex("cc000000");
            Content = _dealerDetailView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Content == null)
            {
                BuildUI();
            }

            _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dispose ends the view's orientation subscription before the content is released; the
            // next OnAppearing sees Content as null and builds a fresh view.
            _dealerDetailView.Dispose();
            Content = null;
            System.GC.Collect();
        }
    }
}
