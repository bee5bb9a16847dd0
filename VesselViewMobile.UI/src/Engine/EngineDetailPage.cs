/*
 * Hosts the engine detail view on a black background, bound to one EngineDetailViewModel that
 * lives as long as the page. The view is dropped when the page disappears and rebuilt when it
 * appears again.
 */
using System;
using VesselViewMobile.UI.Features.Engine;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineDetailPage : ContentPage
    {
        private EngineDetailViewModel _vm;

        public EngineDetailPage()
        {
            _vm = new EngineDetailViewModel();
            BindingContext = _vm;
            BuildUi();
        }

        void BuildUi()
        {
            var view = new EngineDetailView
            {
                BindingContext = this.BindingContext,
                BackgroundColor = Color.Black
            };
            Content = view;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Content == null) 
                BuildUi();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Releasing the view and forcing a collection frees its controls while hidden;
            // OnAppearing rebuilds it because Content is then null.
            this.Content = null;
            GC.Collect(); // Forces Garbage Collection
        }
    }

    public partial class EngineDetailView : ContentView
    {
        public EngineDetailView() => InitializeComponent();
    }
}
