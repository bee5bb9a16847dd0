// Stand-in for Android.Locations (Mono.Android): the phone's GPS, at the position VVM_GPS names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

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
    /// A GPS that reports the boat at rest at "lat,lon" from VVM_GPS (default 41.8781,-87.6298);
    /// VVM_GPS=off turns the GPS off. Fixes go to listeners on a worker thread, as Android's do.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        readonly Dictionary<ILocationListener, Timer> _listeners = new Dictionary<ILocationListener, Timer>();

        static string Setting => Environment.GetEnvironmentVariable("VVM_GPS") ?? "41.8781,-87.6298";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Setting != "off";

        public Location GetLastKnownLocation(string provider)
        {
            if (!IsProviderEnabled(provider))
                return null;
            var parts = Setting.Split(',');
            return new Location
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = 5,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            RemoveUpdates(listener);
            lock (_listeners)
                _listeners[listener] = new Timer(_ =>
                {
                    var fix = GetLastKnownLocation(provider);
                    if (fix != null)
                        listener.OnLocationChanged(fix);
                }, null, 0, Math.Max(minTimeMs, 100));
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
