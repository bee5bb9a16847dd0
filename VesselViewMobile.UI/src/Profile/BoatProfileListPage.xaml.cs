/*
 * Shows the boat profile list. The page creates one BoatProfileListViewModel from its
 * offline-selection flag, makes it the binding context, and wraps it in a BoatProfileListView
 * built in code. The view is dropped each time the page disappears and rebuilt on the next
 * appearance, while the same view model and its loaded list are kept across visits.
 */
using System;
using System.Collections.Generic;
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
    public class BoatProfileListPage : ContentPage
    {
        BoatProfileListViewModel _vm;

        public BoatProfileListPage(bool offlineSelectionMode = false)
        {
            _vm = new BoatProfileListViewModel(offlineSelectionMode);
            BindingContext = _vm;
            BackgroundColor = Color.Black;
            BuildUI();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        
        private void BuildUI()
        {
            BoatProfileListView bplView = new BoatProfileListView(_vm);
            bplView.BindingContext = BindingContext;
            bplView.BackgroundColor = Color.Black;
            Content = bplView;
        }

        protected override void OnAppearing()
        {
            MetricsManager.TrackEvent(eEventCategory.UserNavigation, "Boat Profiles List Page");
            base.OnAppearing();

            if (Content == null)
            {
                BuildUI();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing Content here is what makes the null check in OnAppearing build a fresh view
            // when the page comes back.
            Content = null;
            GC.Collect();
        }
    }
}
