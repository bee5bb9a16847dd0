/*
 * Shows the connect popup, built in code and bound to a CommunicationViewModel created for the
 * given device. The page's show and leave events are passed on to the view model: Appearing on
 * show, and an awaited Disappearing on leave. Title, status text, spinner, percentage and cancel
 * button are stacked in one black frame over a translucent backdrop.
 */
using GenericDataAccess.ConnectedModules;
using Rg.Plugins.Popup.Pages;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Module
{
    /// <summary>
    /// Popup shown while a module connection is set up: progress of the steps and a cancel
    /// button. Leaving it before setup completes disconnects the module (the view model decides).
    /// </summary>
    public class CommunicationPage : PopupPage
    {
        private readonly CommunicationViewModel _vm;

        public CommunicationPage(IDeviceInfo device)
        {
            // Each page creates its own view model for the device it was given.
            _vm = new CommunicationViewModel(device);
            BindingContext = _vm;

            // Only the cancel button or the end of setup closes it.
            CloseWhenBackgroundIsClicked = false;
            BackgroundColor = Color.FromHex("#80221E1F");

            BuildUI();
        }

        private void BuildUI()
        {
            var title = new Label { Text = AppResources.Connect, TextColor = Color.White, FontSize = 25, HorizontalOptions = LayoutOptions.Center };

            var status = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };
            status.SetBinding(Label.TextProperty, "Status");

            var indicator = new ActivityIndicator { Color = Color.White };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsScanning");

            var progress = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };
            // The "{0:0}" format shows whole percent, so a Progress of 42.6 displays as "43%".
            progress.SetBinding(Label.TextProperty, "Progress", stringFormat: "{0:0}%");

            var cancel = new ContentViewButton { HorizontalOptions = LayoutOptions.Center, WidthRequest = 200 };
            // Both the text and the action of the button come from the view model, so it can
            // relabel the button.
            cancel.SetBinding(ContentViewButton.TextProperty, "CancelButtonText");
            cancel.SetBinding(ContentViewButton.CommandProperty, "CancelTapCommand");

            Content = new Frame
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20),
                Content = new StackLayout { Children = { title, status, indicator, progress, cancel } }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.Appearing();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            await _vm.Disappearing();
        }
    }
}
