/*
 * Holds the classes a JSON weather response is deserialized into, a lookup from weather code to a
 * day and night icon character, and two display snapshots built from that data. RootWeatherObject
 * wraps Data, whose lists carry current conditions, nearest area, the request echo and daily
 * weather. WeatherInfoFull keeps each reading in both unit systems. Its copy constructor and
 * GetWeatherInfoBar both read the global IUserSettings to choose which temperature and wind speed
 * to show. WeatherDictionary.GetWeatherIcon turns a snapshot's WeatherCode into the character
 * stored in its WeatherIcon.
 */
using System.Collections.Generic;
using System;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.Settings;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Weather.Models
{
    #region Weather Models
    public class WeatherDesc
    {
        public string value { get; set; }
    }

    public class WeatherIconUrl
    {
        public string value { get; set; }
    }

    public class AreaName
    {
        public string value { get; set; }
    }

    public class Country
    {
        public string value { get; set; }
    }

    public class Region
    {
        public string value { get; set; }
    }

    public class Request
    {
        public string query { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// WeatherService.LoadWeatherInfo reads current_condition[0] and weather[0].astronomy[0]
    /// without checks, so an empty or missing list makes loading throw.
    /// </summary>
    public class Data
    {
        public List<CurrentCondition> current_condition { get; set; }
        public List<NearestArea> nearest_area { get; set; }
        public List<Request> request { get; set; }
        public List<Weather> weather { get; set; }
    }

    /// <summary>
    /// Top-level type handed to Flurl's GetJsonAsync; a response without a data object leaves data
    /// null.
    /// </summary>
    public class RootWeatherObject
    {
        public Data data { get; set; }
    }
    #endregion

    /// <summary>
    /// Pair of characters for one weather code, one shown by day and one by night; for some codes
    /// both are the same.
    /// </summary>
    public class WeatherIcon
    {
        public char ValueDay { get; set; }
        public char ValueNight { get; set; }
    }

    /// <summary>
    /// Lookup from weather code string to its icon pair, held as one static instance filled by the
    /// collection initializer. Many codes share the same pair. Supporting another code means adding
    /// a row here, because looking up an absent code throws.
    /// </summary>
    public class WeatherDictionary : Dictionary<string, WeatherIcon>
    {
        private static readonly WeatherDictionary Instance = new WeatherDictionary
        {
            { "395", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "392", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "389", new WeatherIcon { ValueDay = '\uF010', ValueNight = '\uF02D' } },
            { "386", new WeatherIcon { ValueDay = '\uF00E', ValueNight = '\uF02C' } },
            { "377", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B4' } },
            { "374", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B4' } },
            { "371", new WeatherIcon { ValueDay = '\uF00A', ValueNight = '\uF02A' } },
            { "368", new WeatherIcon { ValueDay = '\uF00A', ValueNight = '\uF02A' } },
            { "365", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B4' } },
            { "362", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B4' } },
            { "359", new WeatherIcon { ValueDay = '\uF008', ValueNight = '\uF028' } },
            { "356", new WeatherIcon { ValueDay = '\uF009', ValueNight = '\uF029' } },
            { "353", new WeatherIcon { ValueDay = '\uF00B', ValueNight = '\uF02B' } },
            { "350", new WeatherIcon { ValueDay = '\uF004', ValueNight = '\uF024' } },
            { "338", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "335", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "332", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "329", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "326", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "323", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "320", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B4' } },
            { "317", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B4' } },
            { "314", new WeatherIcon { ValueDay = '\uF006', ValueNight = '\uF026' } },
            { "311", new WeatherIcon { ValueDay = '\uF006', ValueNight = '\uF026' } },
            { "308", new WeatherIcon { ValueDay = '\uF008', ValueNight = '\uF028' } },
            { "305", new WeatherIcon { ValueDay = '\uF008', ValueNight = '\uF028' } },
            { "302", new WeatherIcon { ValueDay = '\uF009', ValueNight = '\uF029' } },
            { "299", new WeatherIcon { ValueDay = '\uF009', ValueNight = '\uF029' } },
            { "296", new WeatherIcon { ValueDay = '\uF00B', ValueNight = '\uF02B' } },
            { "293", new WeatherIcon { ValueDay = '\uF00B', ValueNight = '\uF02B' } },
            { "284", new WeatherIcon { ValueDay = '\uF006', ValueNight = '\uF026' } },
            { "281", new WeatherIcon { ValueDay = '\uF006', ValueNight = '\uF026' } },
            { "266", new WeatherIcon { ValueDay = '\uF009', ValueNight = '\uF029' } },
            { "263", new WeatherIcon { ValueDay = '\uF009', ValueNight = '\uF029' } },
            { "260", new WeatherIcon { ValueDay = '\uF003', ValueNight = '\uF04A' } },
            { "248", new WeatherIcon { ValueDay = '\uF003', ValueNight = '\uF04A' } },
            { "230", new WeatherIcon { ValueDay = '\uF065', ValueNight = '\uF067' } },
            { "227", new WeatherIcon { ValueDay = '\uF065', ValueNight = '\uF067' } },
            { "200", new WeatherIcon { ValueDay = '\uF010', ValueNight = '\uF02D' } },
            { "185", new WeatherIcon { ValueDay = '\uF006', ValueNight = '\uF026' } },
            { "182", new WeatherIcon { ValueDay = '\uF0B2', ValueNight = '\uF0B3' } },
            { "179", new WeatherIcon { ValueDay = '\uF06B', ValueNight = '\uF06D' } },
            { "176", new WeatherIcon { ValueDay = '\uF00B', ValueNight = '\uF02B' } },
            { "143", new WeatherIcon { ValueDay = '\uF0B6', ValueNight = '\uF04A' } },
            { "122", new WeatherIcon { ValueDay = '\uF013', ValueNight = '\uF013' } },
            { "119", new WeatherIcon { ValueDay = '\uF041', ValueNight = '\uF041' } },
            { "116", new WeatherIcon { ValueDay = '\uF002', ValueNight = '\uF086' } },
            { "113", new WeatherIcon { ValueDay = '\uF00D', ValueNight = '\uF02E' } },
        };

        /// <summary>
        /// Indexes the shared table directly, so an unknown code throws KeyNotFoundException and a
        /// null code throws ArgumentNullException. When called from WeatherService.LoadWeatherInfo,
        /// either exception reaches the general catch there, which replaces the snapshot with N/A
        /// values.
        /// </summary>
        public static char GetWeatherIcon(string code, bool isDay)
        {
            if (isDay)
            {
                return Instance[code].ValueDay;
            }
            else
            {
                return Instance[code].ValueNight;
            }
        }
    }

    /// <summary>
    /// Snapshot of one observation. Raw readings are kept in both units (°F and °C, mph and kph).
    /// CurrentTemp, WindSpeed and the two unit texts hold the values chosen for display, and only
    /// the copy constructor fills those.
    /// </summary>
    public class WeatherInfoFull
    {
        public char WeatherIcon { get; set; }
        public DateTime ObservationTime { get; set; }
        public string ObservationTimeDisplay { get; set; }
        public string CurrentTempF { get; set; }
        public string CurrentTempC { get; set; }

        public string WindSpeedMph { get; set; }
        public string WindSpeedKph { get; set; }

        /// <summary>
        /// Knots per mile per hour.
        /// </summary>
        private const double MPH_TO_KNOTS = 0.86897624190816;
        public string WindSpeedKnots {
            get {
                try
                {
                    // Parses mph as a whole number and rounds to no decimals: "10" gives 10 ×
                    // 0.86897624 = 8.69, shown as "9". A null, empty or decimal string throws
                    // inside the try and yields an empty string instead.
                    double knots = int.Parse(WindSpeedMph) * MPH_TO_KNOTS;
                    return knots.ToString("0");
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public string WindDirDeg { get; set; }
        public string WindDirCompass { get; set; }
        public string WeatherCode { get; set; }
        public string PressureMillibars { get; set; }

        [Obsolete("This is technically defined in the API but doesn't seem to be returned.")]
        public string PressureInches { get; set; }

        public string Sunrise { get; set; }
        public string Sunset { get; set; }
        /// <summary>
        /// Stored as returned; WeatherService picks the day or night icon by comparing sunrise and
        /// sunset, not by reading this string.
        /// </summary>
        public string IsDayTime { get; set; }

        public string CurrentTemp { get; set; }
        public string WindSpeed { get; set; }

        public string SpeedUnitText { get; set; }
        public string TemperatureUnitText { get; set; }


        /// <summary>
        /// Builds the bar from the live settings on every call, so the result follows the current
        /// unit choice; the stored display fields of this instance are not read. Requires an
        /// IUserSettings registered with DependencyService.
        /// </summary>
        public WeatherInfoBar GetWeatherInfoBar()
        {
            IUserSettings settings = DependencyService.Get<IUserSettings>(DependencyFetchTarget.GlobalInstance);
            bool isMetric = settings.IsMetric;
            string speedUnitText;
            string windSpeed;
            // Any selection other than Knots or Kph falls through to mph. Only the knots label
            // comes from localized resources.
            switch (settings.SpeedUnitsSelection)
            {
                case SpeedUnits.Knots:
                    speedUnitText = AppResources.KnotsAbbreviation;
                    windSpeed = WindSpeedKnots;
                    break;
                case SpeedUnits.Kph:
                    speedUnitText = "kph";
                    windSpeed = WindSpeedKph;
                    break;
                default: // mph
                    speedUnitText = "mph";
                    windSpeed = WindSpeedMph;
                    break;
            }

            // Temperature follows IsMetric independently of the speed selection, so a bar can show
            // °C together with mph.
            return new WeatherInfoBar()
            {
                CurrentTemp = isMetric ? CurrentTempC : CurrentTempF,
                TemperatureUnitText = isMetric ? "°C" : "°F",
                WindSpeed = windSpeed,
                SpeedUnitText = speedUnitText,
                WindDirCompass = WindDirCompass,
                WeatherIcon = WeatherIcon,
                OptionalHeading = ""
            };
        }

        /// <summary>
        /// Copies every raw reading, then fixes the display fields to the units selected at the
        /// moment of copying. A later settings change leaves those fields stale until a new copy is
        /// made. A null source leaves all members at their defaults.
        /// </summary>
        public WeatherInfoFull(WeatherInfoFull source)
        {
            if (source != null)
            {
                IUserSettings settings = DependencyService.Get<IUserSettings>(DependencyFetchTarget.GlobalInstance);
                bool isMetric = settings.IsMetric;
                WeatherIcon = source.WeatherIcon;

                ObservationTime = source.ObservationTime;
                CurrentTempF = source.CurrentTempF;
                CurrentTempC = source.CurrentTempC;

                WindSpeedMph = source.WindSpeedMph;
                WindSpeedKph = source.WindSpeedKph;

                WindDirDeg = source.WindDirDeg;
                WindDirCompass = source.WindDirCompass;
                WeatherCode = source.WeatherCode;
                PressureMillibars = source.PressureMillibars;
                Sunrise = source.Sunrise;
                Sunset = source.Sunset;
                IsDayTime = source.IsDayTime;

                // Formatted with the current culture's default DateTime pattern.
                ObservationTimeDisplay = source.ObservationTime.ToString();
                CurrentTemp = isMetric ? source.CurrentTempC : source.CurrentTempF;
                TemperatureUnitText = isMetric ? "°C" : "°F";

                switch(settings.SpeedUnitsSelection)
                {
                    case SpeedUnits.Knots:
                        SpeedUnitText = AppResources.KnotsAbbreviation;
                        // Knots are derived from the source's mph string through WindSpeedKnots,
                        // so a source without a parseable mph value shows an empty speed.
                        WindSpeed = source.WindSpeedKnots;
                        break;
                    case SpeedUnits.Kph:
                        SpeedUnitText = "kph";
                        WindSpeed = source.WindSpeedKph;
                        break;
                    default: // mph
                        SpeedUnitText = "mph";
                        WindSpeed = source.WindSpeedMph;
                        break;
                }
            }
        }

        /// <summary>
        /// Used by WeatherService to build or reset a snapshot without touching settings.
        /// </summary>
        public WeatherInfoFull() { }
    }
    /// <summary>
    /// Reduced display set for a compact weather bar, built by GetWeatherInfoBar or by
    /// WeatherService.BriefCurrentWeather.
    /// </summary>
    public class WeatherInfoBar
    {
        public string CurrentTemp { get; set; }
        public string WindSpeed { get; set; }
        public string WindDirCompass { get; set; }
        public char WeatherIcon { get; set; }
        public string SpeedUnitText { get; set; }
        public string TemperatureUnitText { get; set; }
        public string OptionalHeading { get; set; } = "";
    }
}
