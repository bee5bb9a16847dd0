/*
 * Static factories that each return a new view with the shared popup styling, which the popup
 * pages combine. Card wraps a page's whole layout, Title and Message hide themselves when given no
 * text, and Button colours the primary action red and any other gray. Close pops a popup only
 * while it is on top of the PopupNavigation stack, so the pages' one-time Answer, Save and Cancel
 * paths can call it safely even after the popup has gone.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Popups
{
    /// <summary>
    /// The look the app's popups share (a black card over a dimmed page, red buttons) and the
    /// closing of one.
    /// </summary>
    internal static class PopupParts
    {
        public static readonly Color Dim = Color.FromHex("#80221E1F");
        public static readonly Color Red = Color.FromHex("#EB1C24");
        public static readonly Color Gray = Color.FromHex("#2A2A2A");

        public static View Card(View content)
        {
            // The horizontal margin keeps the card away from the screen edges, and CenterAndExpand
            // centres it vertically on the page.
            return new Frame
            {
                BackgroundColor = Color.Black,
                BorderColor = Red,
                CornerRadius = 0,
                Padding = new Thickness(20),
                Margin = new Thickness(30, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = content
            };
        }

        public static Label Title(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.White,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = !string.IsNullOrWhiteSpace(text)
            };
        }

        public static Label Message(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.White,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = !string.IsNullOrEmpty(text)
            };
        }

        public static Button Button(string text, bool primary)
        {
            // FillAndExpand makes the buttons in a horizontal StackLayout share the row's width
            // rather than shrink to their text.
            return new Button
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = primary ? Red : Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Closes the popup if it is the one on top; one already closed, or covered by another,
        /// is left alone.
        /// </summary>
        public static async Task Close(PopupPage page)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            // PopAsync removes whatever popup is on top. If a button's action has already pushed
            // another popup, or this one is already closed, popping without this check would close
            // the wrong popup.
            if (stack.Count > 0 && stack[stack.Count - 1] == page)
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
