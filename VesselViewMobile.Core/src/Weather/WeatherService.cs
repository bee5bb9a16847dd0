/*
 * Fetches current weather over HTTP for the last known device position, keeps the result as one
 * shared WeatherInfoFull snapshot, and broadcasts it through MessagingCenter as "WeatherUpdate".
 * Location messages feed SetLocation, which stores the coordinates and forces a fetch. Unit-change
 * messages only resend the cached snapshot. StartWeatherService begins a chain of one-shot timers,
 * each requesting a fetch and then scheduling the next, until StopWeatherService clears the
 * running flag. RequestWeatherUpdate decides whether a fetch is due, performs it, and on any
 * failure swaps in an N/A snapshot so the next check fetches again.
 */
using Flurl;
using Flurl.Http;
using Plugin.Connectivity;
using System;
using System.Globalization;
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Core.Weather.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Core.Weather.WeatherService))]

namespace VesselViewMobile.Core.Weather
{
    public class WeatherService : IWeatherService
    {
        /// <summary>
        /// Serves both as the age after which a snapshot counts as stale and as the timer interval
        /// between scheduled fetches.
        /// </summary>
        static TimeSpan REFRESH_LIMIT = TimeSpan.FromMinutes(20);
        /// <summary>
        /// The environment variable, when set, replaces the default base address;
        /// RequestWeatherUpdate appends the request path.
        /// </summary>
        static readonly string WEATHER_URL = Environment.GetEnvironmentVariable("VVM_WEATHER_URL") ?? "https://api.worldweatheronline.com";

        /// <summary>
        /// A value of -10 in both coordinates marks the position as unset; RequestWeatherUpdate
        /// refuses to fetch while both still equal -10.
        /// </summary>
        private double Latitude = -10;
        private double Longitude = -10;

        private bool _serviceRunning;
        /// <summary>
        /// Null until the first fetch attempt. A failure replaces it with an N/A object, and
        /// LoadWeatherInfo updates it in place.
        /// </summary>
        private WeatherInfoFull _currentWeatherInfo = null;

        /// <summary>
        /// Subscribing in the constructor makes the handlers active from creation until they are
        /// unsubscribed; MessagingCenter keeps this instance registered as the subscriber.
        /// </summary>
        public WeatherService()
        {
            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            //Subscribe to device location updates for location based points on certain pages.
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_LONG_DISTANCE_UPDATED, async (sender, arg) =>
            {
                await SetLocation(arg);
            });

            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, async (sender, arg) =>
            {
                await SetLocation(arg);
            });

            // The boolean and SpeedUnits payloads are ignored; either change only resends the
            // cached snapshot.
            MessagingCenter.Subscribe<UserSettings, bool>(this, "UnitsOfMeasureUpdated", (sender, arg) =>
            {
                UnitOfMeasureUpdated();
            });

            MessagingCenter.Subscribe<UserSettings, SpeedUnits>(this, "SpeedUnitsUpdated", (sender, arg) =>
            {
                UnitOfMeasureUpdated();
            });
        }

        /// <summary>
        /// Unsubscribes from the frequent GEOLOCATION_UPDATED message so that only the first such
        /// update drives a fetch; long-distance updates stay subscribed and keep calling this
        /// method. If the forced fetch fails, it waits five seconds and subscribes again, so the
        /// next frequent update retries. After a success it stays unsubscribed.
        /// </summary>
        public async Task SetLocation(GeoLocationPosition pos)
        {
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);

            Latitude = pos.Latitude;
            Longitude = pos.Longitude;

            if (!await RequestWeatherUpdate(true))
            {
                // Failed to update. Issue likely caused by no internet connection. We want to attemp to get one at a later time.
                await Task.Delay(5000);
                MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, async (sender, arg) =>
                {
                    await SetLocation(arg);
                });
            }
        }

        /// <summary>
        /// Resends the cached snapshot without fetching; the payload is null if no fetch has been
        /// attempted yet.
        /// </summary>
        private void UnitOfMeasureUpdated()
        {
            //Update the weather units..
            MessagingCenter.Send<IWeatherService, WeatherInfoFull>(this, "WeatherUpdate", _currentWeatherInfo);
        }

        public Task RequestWeatherUpdate()
        {
            return RequestWeatherUpdate(false);
        }

        /// <summary>
        /// With no snapshot a fetch is always due, and a forced call always fetches. Otherwise a
        /// fetch happens only when the last attempt failed (CurrentTempF is "N/A") or the
        /// observation is at least REFRESH_LIMIT old; for example, an observation 25 minutes old is
        /// past the 20-minute limit. Returns false on any failed attempt, including having no
        /// connection.
        /// </summary>
        private async Task<bool> RequestWeatherUpdate(bool executeUnconditionally)
        {
            var shouldUpdate = false;
            var success = true;
            if (_currentWeatherInfo == null)
            {
                shouldUpdate = true;
            }
            else if (!executeUnconditionally)
            {
                // ObservationTime is either the parsed local observation time from the response or
                // the time of a failure, so the age is measured from whichever was stored.
                TimeSpan obsSpan = DateTime.Now - _currentWeatherInfo.ObservationTime;
                if (_currentWeatherInfo.CurrentTempF == "N/A" || obsSpan >= REFRESH_LIMIT)
                {
                    shouldUpdate = true;
                }
            }

            if (shouldUpdate || executeUnconditionally)
            {
                // Returns before the final broadcast, so no WeatherUpdate message goes out and the
                // previous snapshot stays in place.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    SystemLog.Instance.Error("WeatherService.RequestWeatherUpdate: No Internet connection detected.");

                    //just return out...don't clear out the weather object, we'll just stick
                    //with what we've got until we can get an update!

                    return false;
                }

                string WWOurl = WEATHER_URL + "/premium/v1/weather.ashx";
                try
                {
                    // Throwing here routes an unset position into the ArgumentException handler,
                    // which records an N/A snapshot like any other failure.
                    if (Latitude.Equals(-10) && Longitude.Equals(-10))
                    {
                        throw new ArgumentException("Location not set");
                    }

                    SystemLog.Instance.Info("WeatherService.RequestWeatherUpdate : Weather update started.");
                    // Coordinates are formatted with the invariant culture, so the decimal
                    // separator is always a dot, e.g. "42.5,-87.9", whatever the device locale.
                    RootWeatherObject result = await WWOurl.SetQueryParams(new
                    {
                        key = "YOUR_WEATHER_API_KEY",
                        q = Latitude.ToString(NumberFormatInfo.InvariantInfo) + "," + Longitude.ToString(NumberFormatInfo.InvariantInfo),
                        num_of_days = "today",
                        isDayTime = "yes",
                        tp = Convert.ToInt32(24),
                        fx24 = "yes",
                        localObsTime = "localObsTime,isDayTime",
                        format = "json"
                    }).GetJsonAsync<RootWeatherObject>();
                    // Runs inside the try, so an empty response, a missing list entry or an
                    // unknown weather code lands in the general Exception handler.
                    LoadWeatherInfo(result);
                    MetricsManager.TrackEvent(eEventCategory.Weather, "Weather Service Request", new System.Collections.Generic.Dictionary<string, string>{
                        {"Result", "Success"}
                    });
                }
                catch (FlurlHttpException e)
                {
                    // Failure snapshots carry only N/A temperatures and the current time. The
                    // "N/A" text makes the next non-forced call fetch again; without it, the fresh
                    // ObservationTime would hold fetches off for REFRESH_LIMIT.
                    _currentWeatherInfo = new WeatherInfoFull
                    {
                        CurrentTempF = "N/A",
                        CurrentTempC = "N/A",
                        ObservationTime = DateTime.Now
                    };

                    SystemLog.Instance.Error("Error (other) getting weather info. URL: " + WWOurl + " Position: " + Latitude.ToString(NumberFormatInfo.InvariantInfo) + "," + Longitude.ToString(NumberFormatInfo.InvariantInfo));
                    SystemLog.Instance.Error("Error (other) getting weather info. Message: " + e.Message);
                    MetricsManager.TrackEvent(eEventCategory.Weather, "Weather Service Request", new System.Collections.Generic.Dictionary<string, string> {
                        { "Result","Failure" }
                    });
                    
                    success = false;
                }
                catch (ArgumentException e)
                {
                    // Unlike the other two handlers, this one records no metrics event.
                    _currentWeatherInfo = new WeatherInfoFull
                    {
                        CurrentTempF = "N/A",
                        CurrentTempC = "N/A",
                        ObservationTime = DateTime.Now
                    };

                    SystemLog.Instance.Error("Error (other) getting weather info. URL: " + WWOurl + " Position: " + Latitude.ToString(NumberFormatInfo.InvariantInfo) + "," + Longitude.ToString(NumberFormatInfo.InvariantInfo));
                    SystemLog.Instance.Error("Error (other) getting weather info. Message: " + e.Message);
                    success = false;
                }
                catch (Exception e)
                {
                    _currentWeatherInfo = new WeatherInfoFull
                    {
                        CurrentTempF = "N/A",
                        CurrentTempC = "N/A",
                        ObservationTime = DateTime.Now
                    };

                    SystemLog.Instance.Error("Error (other) getting weather info. URL: " + WWOurl + " Position: " + Latitude.ToString(NumberFormatInfo.InvariantInfo) + "," + Longitude.ToString(NumberFormatInfo.InvariantInfo));
                    SystemLog.Instance.Error("Error (other) getting weather info. Message: " + e.Message);
                    MetricsManager.TrackEvent(eEventCategory.Weather, "Weather Service Request", new System.Collections.Generic.Dictionary<string, string> {
                        { "Result","Failure" }
                    });

                    success = false;
                }
            }

            // Sent even when no fetch was needed, so callers of StartWeatherService or
            // RequestWeatherUpdate always cause a broadcast of the current snapshot.
            MessagingCenter.Send<IWeatherService, WeatherInfoFull>(this, "WeatherUpdate", _currentWeatherInfo);

            return success;
        }

        /// <summary>
        /// Returns the live shared object, which LoadWeatherInfo mutates in place; null before the
        /// first attempt.
        /// </summary>
        public WeatherInfoFull CurrentWeather
        {
            get
            {
                return _currentWeatherInfo;
            }
        }

        /// <summary>
        /// Reads _currentWeatherInfo directly, so fields are null until a snapshot exists;
        /// values are always in mph and °F regardless of user settings.
        /// </summary>
        public WeatherInfoBar BriefCurrentWeather
        {
            get
            {
                return new WeatherInfoBar()
                {
                    CurrentTemp = _currentWeatherInfo?.CurrentTempF,
                    WindSpeed = _currentWeatherInfo?.WindSpeedMph,
                    WindDirCompass = _currentWeatherInfo?.WindDirCompass,
                    WeatherIcon = _currentWeatherInfo?.WeatherIcon ?? default,
                    OptionalHeading = ""
                };
            }
        }

        /// <summary>
        /// Only the first call while stopped starts the timer chain, but every call requests a
        /// non-forced update and returns that task.
        /// </summary>
        public Task StartWeatherService()
        {
            if (!_serviceRunning)
            {
                _serviceRunning = true;
                ScheduleWeatherUpdate();
            }

            // Allow the calling code the opportunity to initialized current weather properties.
            return RequestWeatherUpdate();
        } 

        /// <summary>
        /// Each timer fires once because its callback returns false. The fetch then runs on a
        /// separate task, and if the service is still running the next timer is scheduled back on
        /// the main thread. Each fetch therefore starts REFRESH_LIMIT after the previous one
        /// finished, not on a fixed grid.
        /// </summary>
        private void ScheduleWeatherUpdate()
        {
            Device.StartTimer(REFRESH_LIMIT, () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    // Checked twice because StopWeatherService may run while the fetch is awaited;
                    // the second check ends the chain after that fetch.
                    if (_serviceRunning)
                    {
                        await RequestWeatherUpdate();
                    }

                    if (_serviceRunning)
                    {
                        Device.BeginInvokeOnMainThread(ScheduleWeatherUpdate);
                    }
                });

                return false; //this timer runs once...schedule another event after the weather update...
            });
        }

        /// <summary>
        /// Only clears the flag; a pending timer still fires but skips its fetch and does not
        /// reschedule.
        /// </summary>
        public void StopWeatherService()
        {
            _serviceRunning = false;
        }

        /// <summary>
        /// Reuses the existing snapshot object when there is one, so anyone holding an earlier
        /// reference sees the new values. Only the first current condition and the first day's
        /// first astronomy entry are read.
        /// </summary>
        private void LoadWeatherInfo(RootWeatherObject result)
        {
            if (_currentWeatherInfo == null)
            {
                _currentWeatherInfo = new WeatherInfoFull();
            }

            _currentWeatherInfo.CurrentTempC = result.data.current_condition[0].temp_C;
            _currentWeatherInfo.CurrentTempF = result.data.current_condition[0].temp_F;

            //not sure if the units should be english or metric so we'll store both
            _currentWeatherInfo.PressureMillibars = result.data.current_condition[0].pressure;
            _currentWeatherInfo.WeatherCode = result.data.current_condition[0].weatherCode;
            _currentWeatherInfo.WindDirDeg = result.data.current_condition[0].winddirDegree;
            _currentWeatherInfo.WindDirCompass = result.data.current_condition[0].winddir16Point;
            _currentWeatherInfo.WindSpeedKph = result.data.current_condition[0].windspeedKmph;
            _currentWeatherInfo.WindSpeedMph = result.data.current_condition[0].windspeedMiles;
            _currentWeatherInfo.Sunrise = result.data.weather[0].astronomy[0].sunrise;
            _currentWeatherInfo.Sunset = result.data.weather[0].astronomy[0].sunset;

            DateTime observationTime;
            // Falls back to the device clock when the local observation time cannot be parsed.
            _currentWeatherInfo.ObservationTime = DateTime.TryParse(result.data.current_condition[0].localObsDateTime, out observationTime) ? observationTime : DateTime.Now;

            _currentWeatherInfo.IsDayTime = result.data.current_condition[0].isdaytime;

            DateTime sunrise;
            // A failed parse leaves DateTime.MinValue; if sunset fails to parse, the comparison
            // below is false and the night icon is chosen.
            DateTime.TryParse(_currentWeatherInfo.Sunrise, out sunrise);

            DateTime sunset;
            DateTime.TryParse(_currentWeatherInfo.Sunset, out sunset);

            // Both ends are inclusive: an observation at 14:00 with sunrise 06:45 and sunset 19:30
            // on the same date gives the day icon, and one at 20:00 gives the night icon.
            bool IsDayTime = (sunrise <= _currentWeatherInfo.ObservationTime) && (_currentWeatherInfo.ObservationTime <= sunset);

            // An unknown or null WeatherCode throws here after the other fields are already
            // updated; the caller's handler then replaces the whole snapshot.
            _currentWeatherInfo.WeatherIcon = WeatherDictionary.GetWeatherIcon(_currentWeatherInfo.WeatherCode, IsDayTime);
        }
    }
}
