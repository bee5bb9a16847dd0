// Stand-in for Android.Locations (Mono.Android): the phone's GPS, starting at the position VVM_GPS
// names and moving as the legs in the file VVM_GPS_MOTION names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Bearing { get; set; }
        public float Speed { get; set; }
        public long Time { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
    }

    /// <summary>
    /// A GPS that reports the boat at "lat,lon" from VVM_GPS (default 41.8781,-87.6298), at rest
    /// unless VVM_GPS_MOTION names a file of legs; VVM_GPS=off turns the GPS off. Fixes go to
    /// listeners on the main looper, as Android's do for updates asked for on the main thread.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        readonly Dictionary<ILocationListener, Timer> _listeners = new Dictionary<ILocationListener, Timer>();

        static readonly DateTime _start = DateTime.UtcNow;

        static string Setting => Environment.GetEnvironmentVariable("VVM_GPS") ?? "41.8781,-87.6298";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Setting != "off";

        public Location GetLastKnownLocation(string provider)
        {
            if (!IsProviderEnabled(provider))
                return null;
            var parts = Setting.Split(',');
            var fix = new Location
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = 5,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            Move(fix, (DateTime.UtcNow - _start).TotalSeconds);
            return fix;
        }

        /// <summary>
        /// Moves a fix at rest at the start along the legs of VVM_GPS_MOTION, one a line:
        /// "seconds speed heading" (m/s, degrees); over each leg the speed changes evenly to the
        /// leg's speed. After the last leg the boat is at rest where it stopped.
        /// </summary>
        static void Move(Location fix, double seconds)
        {
            var file = Environment.GetEnvironmentVariable("VVM_GPS_MOTION");
            if (string.IsNullOrEmpty(file))
                return;
            foreach (var line in File.ReadAllLines(file))
            {
                var leg = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (leg.Length < 3 || leg[0].StartsWith("#"))
                    continue;
                double length = double.Parse(leg[0], CultureInfo.InvariantCulture), speed = double.Parse(leg[1], CultureInfo.InvariantCulture);
                double heading = double.Parse(leg[2], CultureInfo.InvariantCulture) * Math.PI / 180, t = Math.Min(seconds, length);
                var v = fix.Speed + (speed - fix.Speed) * (length > 0 ? t / length : 1);
                var metres = (fix.Speed + v) / 2 * t;
                fix.Latitude += metres * Math.Cos(heading) / 111320;
                fix.Longitude += metres * Math.Sin(heading) / (111320 * Math.Cos(fix.Latitude * Math.PI / 180));
                fix.Speed = (float)v;
                fix.Bearing = float.Parse(leg[2], CultureInfo.InvariantCulture);
                if ((seconds -= t) <= 0)
                    return;
            }
            fix.Speed = 0;
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            RemoveUpdates(listener);
            lock (_listeners)
                _listeners[listener] = new Timer(_ => MainLooper.Post(() =>
                {
                    var fix = GetLastKnownLocation(provider);
                    if (fix != null)
                        listener.OnLocationChanged(fix);
                }), null, 0, Math.Max(minTimeMs, 100));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_listeners)
            {
                if (_listeners.Remove(listener, out var timer))
                    timer.Dispose();
            }
        }
    }
}
