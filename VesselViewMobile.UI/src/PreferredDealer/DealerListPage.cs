/*
 * Hosts the dealer list view and avoids reloading it around a visit to the dealer detail page.
 * When the page disappears while the top page of the navigation stack holds a DealerDetailView,
 * the list keeps its content and sets a flag. The next appearing clears that flag and skips the
 * view model reload. Otherwise disappearing drops the content, and appearing rebuilds it and calls
 * Page_Appearing.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class DealerListPage : ContentPage
    {
        private readonly DealerListViewModel _vm;
        /// <summary>
        /// Set when leaving for the detail page and consumed by the next OnAppearing.
        /// </summary>
        private bool _returningFromDetail;

        public DealerListPage(DealerListViewModel vm)
        {
            _vm = vm;
            this.BindingContext = _vm;
            this.BackgroundColor = Color.Black;
            BuildUI();
        }

        private void BuildUI()
        {
            var dealerListView = new DealerListView(_vm);
            dealerListView.BindingContext = BindingContext;
            dealerListView.BackgroundColor = Color.Black;
            this.On<iOS>().SetUseSafeArea(true);
            Content = dealerListView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.Content == null)
            {
                BuildUI();
            }

            if (_returningFromDetail)
            {
                _returningFromDetail = false;
                return;
            }

            _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            var page = Navigation.NavigationStack.LastOrDefault();

            // In this case base.OnDisappearing is skipped as well, and the content is kept.
            if (page is ContentPage contentPage && contentPage.Content is DealerDetailView)
            {
                _returningFromDetail = true;
                return;
            }

            base.OnDisappearing();
            this.Content = null;
            GC.Collect();
        }
    }
}
