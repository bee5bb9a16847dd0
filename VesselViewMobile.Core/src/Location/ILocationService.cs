/*
 * Declares location tracking: starting and stopping updates, reading the current position and
 * speed data, resetting peak and average speed, and saving a position for a later session.
 */
using System;
using System.Threading.Tasks;
using VesselViewMobile.Core.Location.Models;
using TK.CustomMap;

namespace VesselViewMobile.Core.Location
{
    public interface ILocationService
    {
        bool IsLocationEnabled { get;  }
        bool IsLocationStarted { get; }
        Task RequestLocationUpdate();
        GeoLocationPosition GetCurrentSpeedData();
        Position GetCurrentPosition();
        void ResetPeakSpeed();
        void ResetAverageSpeed();
        Task SaveCurrentLocationToDevice();
        Position GetPreviousSessionDeviceLocation();
        /// <summary>
        /// The minimumTime and distance values set the update thresholds; heading is included
        /// unless includeHeading is false.
        /// </summary>
        Task<bool> StartLocationService(TimeSpan minimumTime, double distance, bool includeHeading = true);
        Task<bool> StartLocationServiceWithLastSettings();
        Task<bool> StopLocationService();
        /// <summary>
        /// Takes three distances, short to long, plus a track flag.
        /// </summary>
        void SetDistanceMonitors(double shortdist, double meddist, double longdist, bool track);
    }
}
