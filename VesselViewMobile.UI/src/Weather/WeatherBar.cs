using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Weather
{
    /// <summary>
    /// The strip above the map: weather icon, temperature, wind and, while moving, the heading.
    /// Its binding context is a WeatherInfoBar.
    /// </summary>
    public class WeatherBar : ContentView
    {
        public WeatherBar()
        {
            Padding = new Thickness(10, 5);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Children =
                {
                    BarLabel("WeatherIcon", "{0}"),
                    BarLabel("CurrentTemp", null, "TemperatureUnitText"),
                    BarLabel("WindDirCompass", null),
                    BarLabel("WindSpeed", null, "SpeedUnitText"),
                    BarLabel("OptionalHeading", null)
                }
            };
        }

        /// <summary>
        /// A value label, followed by its unit label when a unit path is given.
        /// </summary>
        static View BarLabel(string path, string format, string unitPath = null)
        {
            var value = new Label { TextColor = Color.White, FontSize = 16, VerticalOptions = LayoutOptions.Center };
            value.SetBinding(Label.TextProperty, path, stringFormat: format);

            if (unitPath == null)
            {
                return value;
            }

            var unit = new Label { TextColor = Color.White, FontSize = 16, VerticalOptions = LayoutOptions.Center };
            unit.SetBinding(Label.TextProperty, unitPath);

            return new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2, Children = { value, unit } };
        }
    }
}
