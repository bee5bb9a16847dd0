/*
 * Shows the weather held by the given WeatherDetailViewModel, with each reading bound through a
 * "Weather." path. Row builds each title, value and optional unit line. The refresh button runs
 * the view model's RefreshCommand. When the page disappears it tells the view model to
 * unsubscribe, so the view model must be a fresh one for each page.
 */
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace VesselViewMobile.UI.Features.Weather
{
    /// <summary>
    /// The current weather at the boat's position, opened from the weather bar over the map.
    /// </summary>
    public class WeatherDetailPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Kept so that OnDisappearing can reach the view model without casting BindingContext.
        /// </summary>
        readonly WeatherDetailViewModel _vm;

        public WeatherDetailPage(WeatherDetailViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            BackgroundColor = Color.Black;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            var icon = new Label { TextColor = Color.White, FontSize = 60, HorizontalOptions = LayoutOptions.Center };
            // Each path starts at Weather. When the view model replaces Weather and raises
            // PropertyChanged, every such binding reads its value again from the new object.
            icon.SetBinding(Label.TextProperty, "Weather.WeatherIcon");

            var refresh = new Button { Text = "\u21BB", TextColor = Color.White, BackgroundColor = Color.Transparent };
            refresh.SetBinding(Button.CommandProperty, "RefreshCommand");

            // Pressure has no unit path, so its format adds the unit inside the value label: a
            // reading of 1013 shows as "1013 mb".
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    Spacing = 10,
                    Children =
                    {
                        icon,
                        Row("Temperature", "Weather.CurrentTemp", "Weather.TemperatureUnitText"),
                        Row("Wind", "Weather.WindSpeed", "Weather.SpeedUnitText"),
                        Row("Wind direction", "Weather.WindDirCompass", null),
                        Row("Pressure", "Weather.PressureMillibars", null, "{0} mb"),
                        Row("Sunrise", "Weather.Sunrise", null),
                        Row("Sunset", "Weather.Sunset", null),
                        Row("Observed", "Weather.ObservationTimeDisplay", null),
                        refresh
                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MetricsManager.TrackEvent(eEventCategory.Weather, "Weather Detail Page");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The page is built anew for every visit, so its view model stops listening here.
            _vm.UnsubscribeFromMessages();
        }

        /// <summary>
        /// With a null format, the bound value is shown as it is. EndAndExpand pushes the value,
        /// and the unit label that follows it, to the right edge, away from the gray title.
        /// </summary>
        static View Row(string title, string valuePath, string unitPath, string format = null)
        {
            var value = new Label { TextColor = Color.White, FontSize = 18, HorizontalOptions = LayoutOptions.EndAndExpand };
            value.SetBinding(Label.TextProperty, valuePath, stringFormat: format);

            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = title, TextColor = Color.Gray, FontSize = 18 }, value }
            };

            // The unit is added only when a path is given, so it sits right after the value.
            if (unitPath != null)
            {
                var unit = new Label { TextColor = Color.White, FontSize = 18 };
                unit.SetBinding(Label.TextProperty, unitPath);
                row.Children.Add(unit);
            }

            return row;
        }
    }
}
