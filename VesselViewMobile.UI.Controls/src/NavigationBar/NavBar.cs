/*
 * Builds five black buttons into one stack. Each button's Command is bound by path to the bar's
 * inherited binding context, so the bar holds no logic of its own. A private bindable property,
 * bound to LandscapeOrientation, switches the stack between a row and a column.
 */
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.NavigationBar
{
    /// <summary>
    /// The main page's tab bar: engine, map, the moment menu, history and checklist. Each button
    /// runs the binding context's command of that name (EngineTapCommand, MapTapCommand,
    /// CircleTapCommand, HistoryTapCommand, ChecklistTapCommand); LandscapeOrientation stands the
    /// bar up along the right edge.
    /// </summary>
    public class NavBar : ContentView
    {
        /// <summary>
        /// The callback runs only when the value changes. The default of false matches the stack's
        /// starting horizontal orientation, so the two agree before any binding applies.
        /// </summary>
        private static readonly BindableProperty LandscapeProperty =
            BindableProperty.Create("Landscape", typeof(bool), typeof(NavBar), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((NavBar)bindable)._buttons.Orientation = (bool)newValue ? StackOrientation.Vertical : StackOrientation.Horizontal);

        private readonly StackLayout _buttons;

        public NavBar()
        {
            BackgroundColor = Color.Black;
            _buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    Tab(AppResources.Engine, "EngineTapCommand"),
                    Tab(AppResources.Location, "MapTapCommand"),
                    Tab(AppResources.CaptureAMoment, "CircleTapCommand"),
                    Tab(AppResources.History, "HistoryTapCommand"),
                    Tab(AppResources.Checklist, "ChecklistTapCommand")
                }
            };
            Content = _buttons;
            // The path resolves against whatever binding context the bar inherits. Until that
            // context has LandscapeOrientation, the bar stays a horizontal row.
            this.SetBinding(LandscapeProperty, "LandscapeOrientation");
        }

        private static Button Tab(string text, string commandPath)
        {
            var button = new Button
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = Color.Black,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The binding has no explicit source. If the context lacks the named command, Command
            // stays null and a tap runs nothing.
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }
    }
}
