/*
 * Builds a fixed-height black header as a three-column grid holding the menu button, the logo and
 * the connection-status button. It reads no data of its own. Each control binds to a property path
 * on the binding context it inherits, so the hosting page's view model must expose the three
 * command names and StatusIndicator, or those bindings stay empty. The status text passes through
 * the nested converter, which turns the state's name into resource text for the current culture.
 */
using System;
using System.Globalization;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.NavigationBar
{
    /// <summary>
    /// The bar above the main carousel: the menu button (ToggleMenuCommand), the logo
    /// (MainWebPageTapCommand) and the module's connection state (StatusIndicator; tapping it runs
    /// WirelessTapCommand), all from the binding context.
    /// </summary>
    public class MasterDetailHeader : ContentView
    {
        public MasterDetailHeader()
        {
            BackgroundColor = Color.Black;
            HeightRequest = 50;

            var menuButton = new Button { Text = "\u2630", TextColor = Color.White, BackgroundColor = Color.Transparent };
            menuButton.SetBinding(Button.CommandProperty, "ToggleMenuCommand");

            var logo = new Image { Source = "logo.png", Aspect = Aspect.AspectFit };
            var logoTap = new TapGestureRecognizer();
            logoTap.SetBinding(TapGestureRecognizer.CommandProperty, "MainWebPageTapCommand");
            logo.GestureRecognizers.Add(logoTap);

            var statusButton = new Button { TextColor = Color.White, BackgroundColor = Color.Transparent };
            // Text and Command bind separately, so the shown state and the tap action can change
            // independently of each other.
            statusButton.SetBinding(Button.TextProperty, "StatusIndicator", converter: new StatusTextConverter());
            statusButton.SetBinding(Button.CommandProperty, "WirelessTapCommand");

            // The two Auto columns shrink to the buttons' width, and the Star column gives the
            // logo everything left over; AspectFit keeps the logo's proportions inside that space.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            grid.Children.Add(menuButton, 0, 0);
            grid.Children.Add(logo, 1, 0);
            grid.Children.Add(statusButton, 2, 0);
            Content = grid;
        }

        /// <summary>
        /// A state (Connected, Disconnected) shows as the resource text of its name.
        /// </summary>
        private class StatusTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var name = value?.ToString();
                // A null or empty state gives null, so the button shows no text. A state name with
                // no resource entry makes GetString return null, and the raw name is shown
                // instead.
                return string.IsNullOrEmpty(name) ? null : AppResources.ResourceManager.GetString(name, AppResources.Culture) ?? name;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // These bindings are one-way, so nothing converts text back into a state.
                throw new NotSupportedException();
            }
        }
    }
}
