/*
 * Wraps Android's GPS provider as the app's location service. InitLocationService registers this
 * object as the listener and StopLocationService unregisters it. Each fix, live or last known, is
 * published through OnLocationChanged to MessagingCenter subscribers.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using VesselViewMobile.Shared.Location;
using VesselViewMobile.Shared.Location.Models;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.Location_Android))]

namespace VesselViewMobile.Droid.Device
{
    /// <summary>
    /// The phone's GPS: each fix goes out as "LocationUpdate" with a LocationPosition.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Location_Android : Java.Lang.Object, ILocation, ILocationListener
    {
        /// <summary>
        /// The LocationManager is fetched from the system on every access rather than held.
        /// </summary>
        private LocationManager Manager => (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

        public bool IsLocationEnabled => Manager.IsProviderEnabled(LocationManager.GpsProvider);

        public bool IsLocationListening { get; private set; }

        public Task<bool> InitLocationService(TimeSpan minimumTime, double distance, bool includeHeading)
        {
            // With GPS off, nothing is registered and the task returns false.
            if (!IsLocationEnabled)
            {
                return Task.FromResult(false);
            }
            // The minimum interval goes in milliseconds and the minimum distance in metres; for
            // example, a 2 s TimeSpan becomes 2000.
            Manager.RequestLocationUpdates(LocationManager.GpsProvider, (long)minimumTime.TotalMilliseconds, (float)distance, this);
            IsLocationListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopLocationService()
        {
            Manager.RemoveUpdates(this);
            IsLocationListening = false;
            return Task.FromResult(true);
        }

        public Task RequestCurrentPosition()
        {
            // Only the cached last fix is used, so no new fix is awaited, and nothing is sent when
            // there is none.
            var fix = Manager.GetLastKnownLocation(LocationManager.GpsProvider);
            if (fix != null)
            {
                OnLocationChanged(fix);
            }
            return Task.CompletedTask;
        }

        public void OnLocationChanged(Location location)
        {
            // Heading is the fix's bearing, and TimeStamp converts Android's milliseconds since
            // the Unix epoch to a UTC DateTimeOffset.
            MessagingCenter.Send<ILocation, LocationPosition>(this, "LocationUpdate", new LocationPosition
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Altitude = location.Altitude,
                Accuracy = location.Accuracy,
                Heading = location.Bearing,
                Speed = location.Speed,
                TimeStamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time)
            });
        }
    }
}
