/*
 * Shows the fuel history view in a page, with one view model shared as the binding context of
 * both. The view is built in the constructor. It is dropped when the page disappears and built
 * again on the next appearance, so a hidden page holds no view tree.
 */
using System;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelHistoryPage : ContentPage
    {
        private FuelHistoryViewModel _vm;

        public FuelHistoryPage( FuelHistoryViewModel vm )
        {
            _vm = vm;
            BindingContext = _vm;
            BuildUI();
        }

        private void BuildUI( )
        {
            var view = new FuelHistoryView
            {
                BindingContext = BindingContext,
                BackgroundColor = Color.Black
            };
            this.Content = view;
        }

        protected override void OnAppearing( )
        {
            base.OnAppearing();

            // Content is null only after OnDisappearing, so the first appearance keeps the view
            // built by the constructor.
            if ( this.Content is null ) 
                BuildUI();
        }

        protected override void OnDisappearing( )
        {
            base.OnDisappearing();

            this.Content = null;
            GC.Collect();
        }
    }
}
