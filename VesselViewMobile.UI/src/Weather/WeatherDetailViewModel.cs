using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core.Weather;
using VesselViewMobile.Core.Weather.Models;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Weather
{
    /// <summary>
    /// View model for the weather detail page: the current weather in the user's units, kept up
    /// to date from the weather service's updates while the page is shown.
    /// </summary>
    public class WeatherDetailViewModel : BaseViewModel
    {
        WeatherInfoFull _weather;
        public WeatherInfoFull Weather
        {
            get => _weather;
            set
            {
                _weather = value;
                OnPropertyChanged(nameof(Weather));
            }
        }

        public ICommand RefreshCommand { get; }

        public WeatherDetailViewModel()
        {
            var weatherService = DependencyService.Get<IWeatherService>();

            // The copy converts the readings to the units chosen in the settings.
            Weather = new WeatherInfoFull(weatherService.CurrentWeather);

            MessagingCenter.Subscribe<IWeatherService, WeatherInfoFull>(this, "WeatherUpdate", (sender, arg) =>
            {
                Weather = new WeatherInfoFull(arg);
            });

            RefreshCommand = new Command(async () => await Refresh());
        }

        async Task Refresh()
        {
            await DependencyService.Get<IWeatherService>().RequestWeatherUpdate();
        }

        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IWeatherService, WeatherInfoFull>(this, "WeatherUpdate");
        }
    }
}
