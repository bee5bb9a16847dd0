using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineDataSelectionPage : ContentPage
    {
        private EngineDataSelectionViewModel _vm;

        /// <summary>
        /// The page argument goes straight to the view model. Its meaning is defined there.
        /// </summary>
        public EngineDataSelectionPage(int page)
        {
            _vm = new EngineDataSelectionViewModel(page);
            BindingContext = _vm;
            BackgroundColor = Color.Black;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true); // adds extra padding in landscape mode to clear back button notch/island      
            BuildUi();
        }

        private void BuildUi()
        {
            Content = new EngineDataSelectionView(_vm)
            {
                BindingContext = BindingContext,
                BackgroundColor = Color.Black
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing sets Content to null, so the UI is rebuilt if the page appears again.
            if (Content == null)
            {
                // OnDisappearing also drops _vm; BindingContext still holds it. A new view model
                // would add a second page when the argument is -1.
                _vm = BindingContext as EngineDataSelectionViewModel;
                BuildUi();
            }
        }

        protected override void OnDisappearing()
        {
            // This PageDeleted flag was added at some point.  It stops both the VM and Page from running the SaveActiveSensors on disappearing at the same time on Android.
            // We instead choose to save on disappearing of the page instead of the View because this page is used multiple times in the new edit flow and 
            // saving on the view would get called each time we navigate which copies the active sensors and wipes out the User Preferences (edit)
            if (_vm != null && _vm.PageDeleted == false)
            {
                // Saving is skipped once the view model reports PageDeleted, so the page and the
                // view model do not both save.
                _vm.SaveActiveSensors(true);
            }
            base.OnDisappearing();

            // Clean up the bindings and listeners for the View and the VM.  Otherwise this page could be cached multiple times taking up a lot of memory.
            _vm = null;
            Content = null;
            // This forces a full collection after releasing the view and the view model.
            GC.Collect();
        }
    }
}
