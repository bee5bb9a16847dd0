/*
 * Popup page hosting a ProfileChoiceModalView that shares the page's ProfileChoiceModalViewModel,
 * which is created from the given device info. The view is dropped when the page disappears and
 * rebuilt with the same view model on the next appearance.
 */
namespace VesselViewMobile.UI.Features.Module
{
    using GenericDataAccess.ConnectedModules;
    using System;
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Pages;
    using VesselViewMobile.UI.Controls;

    public class ProfileChoiceModalPage : PopupPage
    {
        ProfileChoiceModalViewModel _vm;

        public ProfileChoiceModalPage(IDeviceInfo deviceInfo)
        {
            _vm = new ProfileChoiceModalViewModel(deviceInfo);
            BindingContext = _vm;

            // Don't close when background is clicked.
            CloseWhenBackgroundIsClicked = false;

            BuildUI();
        }

        void BuildUI()
        {
            // Need to create the view within here so the ChoiceModalView OnAppearing get's called
            var view = new ProfileChoiceModalView
            {
                BindingContext = this.BindingContext
            };

            Content = view;
            // The hex value has a leading alpha byte, so the backdrop is semi-transparent.
            BackgroundColor = Xamarin.Forms.Color.FromHex("#80221E1F");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // It was disposed.
            if (Content == null)
            {
                BuildUI();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing Content lets the view be collected, and OnAppearing checks for null to
            // rebuild it.
            Content = null;
            GC.Collect();
        }
    }
}
