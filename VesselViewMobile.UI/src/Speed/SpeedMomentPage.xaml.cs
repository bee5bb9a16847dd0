/*
 * Hosts the XAML view for writing a speed moment. It binds to the SpeedInfoViewModel passed in, so
 * it shows and edits the same values that view model saves and shares. The view is dropped each
 * time the page disappears and rebuilt from XAML when it appears again.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using GenericDataAccess.Moments;
using VesselViewMobile.Core.AppCenter;

namespace VesselViewMobile.UI.Features.Speed
{
    public partial class SpeedMomentPage : ContentPage
    {
        SpeedInfoViewModel _vm;

        public SpeedMomentPage(SpeedInfoViewModel vm)
        {
            _vm = vm;
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the shared view model.
            BindingContext = vm;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Content == null)
            {
                _vm = BindingContext as SpeedInfoViewModel;
                // The first load's x:Names are still registered on the page; a second load would throw.
                ClearValue(NameScope.NameScopeProperty);
                InitializeComponent();
            }

            MetricsManager.TrackEvent(eEventCategory.Page, "Moment Page", new Dictionary<string, string>()
            {
                { "Type", "Speed" }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The binding context stays set, so OnAppearing can get the view model back from it
            // after _vm is cleared here.
            _vm = null;
            Content = null;
            GC.Collect(0);
        }
    }
}
