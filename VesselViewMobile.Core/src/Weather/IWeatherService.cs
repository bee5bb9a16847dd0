/*
 * Declares a weather service that is started asynchronously and stopped synchronously. It is given
 * a location, asked for updates, and read as full or brief current weather.
 */
using System.Threading.Tasks;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Weather.Models;

namespace VesselViewMobile.Core.Weather
{
  public interface IWeatherService
  {
    Task RequestWeatherUpdate();

    WeatherInfoFull CurrentWeather { get; }

    WeatherInfoBar BriefCurrentWeather { get; }

    Task StartWeatherService();
    void StopWeatherService();

    Task SetLocation(GeoLocationPosition location);
  }
}
