// https://msdn.microsoft.com/en-us/library/system.device.location.geocoordinate(v=vs.110).aspx
using System;
using System.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Location.Models
{
    /// <summary>
    /// Holds one location fix plus trip speed and distance figures. Speeds are stored in mph and
    /// converted on read, because the kph and knots properties multiply the stored value by fixed
    /// factors.
    /// </summary>
    public class GeoLocationPosition
    {
        /// <summary>
        /// Speeds that round to 2 or less in the displayed unit are shown as "0".
        /// </summary>
        const int CLIP_SPEED = 2;
        const double MPH_TO_KPH = 1.60934;
        const double MPH_TO_KNOTS = 0.86897624190816;

        int _speedSampleCount;
        double _speedTotal;
        double _heading;
        double _speed;
        double _peakSpeed;
        double _peakSpeedRPM = 0;
        double _avgSpeed;
        double _distanceInM;
        double _distanceInK;

        public double Speed { 
            get {
                return _speed;
            }
            set {
                _speed = value;
            }
        }
        public double SpeedKph { get { return _speed * MPH_TO_KPH; } }
        public double SpeedKnots { get { return _speed * MPH_TO_KNOTS; } }

        /// <summary>
        /// Rounds to the nearest half: 3.3 mph doubles to 6.6, rounds to 7 and halves to 3.5. An
        /// exact quarter such as 3.25 goes up to 3.5, because midpoints round away from zero.
        /// </summary>
        public double RoundedSpeed { get { return Math.Round(_speed * 2, MidpointRounding.AwayFromZero) / 2; } }
        public double RoundedSpeedKph { get { return Math.Round(this.SpeedKph * 2, MidpointRounding.AwayFromZero) / 2; } }
        public double RoundedSpeedKnots { get { return Math.Round(this.SpeedKnots * 2, MidpointRounding.AwayFromZero) / 2; } }

        /// <summary>
        /// Formats with one decimal using the number format of the culture returned by ILocalize,
        /// so 3.5 may appear as "3,5".
        /// </summary>
        public string ClippedSpeed { get { return RoundedSpeed <= CLIP_SPEED ? "0" : RoundedSpeed.ToString("0.0", NumberFormatInfo.GetInstance(DependencyService.Get<VesselViewMobile.Globalization.ILocalize>().GetCurrentCultureInfo())); } }
        public string ClippedSpeedKph { get { return RoundedSpeedKph <= CLIP_SPEED ? "0" : RoundedSpeedKph.ToString("0.0", NumberFormatInfo.GetInstance(DependencyService.Get<VesselViewMobile.Globalization.ILocalize>().GetCurrentCultureInfo())); } }
        public string ClippedSpeedKnots { get { return RoundedSpeedKnots <= CLIP_SPEED ? "0" : RoundedSpeedKnots.ToString("0.0", NumberFormatInfo.GetInstance(DependencyService.Get<VesselViewMobile.Globalization.ILocalize>().GetCurrentCultureInfo())); } }

        public double AvgSpeed { 
            get { return _avgSpeed; }
            set { _avgSpeed = value; }
        }
        public double AvgSpeedKph { get { return _avgSpeed * MPH_TO_KPH; } }
        public double AvgSpeedKnots { get { return _avgSpeed * MPH_TO_KNOTS; } }

        public double PeakSpeed { 
            get { return _peakSpeed; } 
            set { _peakSpeed = value; }
        }
        /// <summary>
        /// Peak speeds in kph and knots are rounded to the nearest half the same way; PeakSpeed
        /// itself is not rounded.
        /// </summary>
        public double PeakSpeedKph { get { return Math.Round(_peakSpeed * MPH_TO_KPH * 2, MidpointRounding.AwayFromZero) / 2; } }
        public double PeakSpeedKnots { get { return Math.Round(_peakSpeed * MPH_TO_KNOTS * 2, MidpointRounding.AwayFromZero) / 2; } }
        public double PeakSpeedRPM {
            get { return _peakSpeedRPM; }
            set { _peakSpeedRPM = value; }
        }

        public double Heading { 
            get { return _heading; }            
            set { 
                // Zero and negative values are ignored, so the last positive heading is kept.
                if (value > 0.0)
                    _heading = value;
            }
        }
        public string HeadingText { get { return GetCompassDirectionText(this.Heading); } }
            
        public double Altitude { get; set; }

        public double Latitude { get; set; }
        public string LatitudeDMS {  get { return GetDMSText(this.Latitude, true); }  }
        public double Longitude { get; set; }
        public string LongitudeDMS { get { return GetDMSText(this.Longitude, false); } }

        public double Accuracy { get; set; }

        public DateTimeOffset TimeStamp { get; set; }

        /// <summary>
        /// These only store values; FuelService copies DistanceInMiles from GEOLOCATION_UPDATED
        /// messages.
        /// </summary>
        public double DistanceInMiles { get { return _distanceInM; } set { _distanceInM = value; } }
        public double DistanceInKilos { get { return _distanceInK; } set { _distanceInK = value; } }

        string GetCompassDirectionText(double degree)
        {
            string[] directions = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW", "N" };

            // Adding 11.25 centers each 22.5° sector on its direction. For example, 350° gives
            // 361.25 % 360 = 1.25, index 0, "N", and 100° gives 111.25 / 22.5 = 4.9, index 4, "E".
            var i = (int)Math.Floor((((degree + 11.25) % 360) / 22.5));
            return directions[i];
        }

        static public string GetDMSText(double coordinate, bool latitude)
        {
            // The sign only picks the hemisphere letter; the numbers are built from the absolute
            // value.
            bool isNegative = coordinate < 0;
            coordinate = Math.Abs(coordinate);

            int degree = (int)Math.Floor(coordinate);
            double fraction = (coordinate - degree);

            // seconds holds the whole fraction in seconds of arc, which is split below into
            // minutes and the remaining second; for example, 12.5 gives 1800, so 30 minutes and 0
            // seconds.
            int seconds = (int) Math.Floor(3600.0 * fraction);
            int minutes;

            var second = seconds % 60;
            minutes = (int)Math.Floor(seconds / 60.0);

            // What is left after whole seconds becomes milliseconds, truncated rather than
            // rounded.
            fraction = (fraction * 3600) - seconds;

            var ms = (int)(1000 * fraction);

            var result = "";
            // Produces text such as 12° 30' 00.000" N; latitude uses N or S and longitude uses E
            // or W.
            if(latitude)
                result = string.Format("{0}° {1:00}' {2:00}.{3:000}\" {4}", degree, minutes, second, ms, isNegative ? 'S' : 'N');
            else
                result = string.Format("{0}° {1:00}' {2:00}.{3:000}\" {4}", degree, minutes, second, ms, isNegative ? 'W' : 'E');
            return result;
        }
    }
}
