using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Popups
{
    /// <summary>
    /// A busy spinner over the page. Whoever pushes it pops it when the work is done, so neither
    /// a background tap nor the back button closes it.
    /// </summary>
    public class ModalActivityIndicator : PopupPage
    {
        public ModalActivityIndicator()
        {
            CloseWhenBackgroundIsClicked = false;
            BackgroundColor = Color.Gray.MultiplyAlpha(0.5);
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
