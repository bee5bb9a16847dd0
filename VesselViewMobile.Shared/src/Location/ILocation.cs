using System;
using System.Threading.Tasks;

namespace VesselViewMobile.Shared.Location
{
    /// <summary>
    /// The phone's location source. Each fix is sent through MessagingCenter as "LocationUpdate"
    /// with a Models.LocationPosition, sender ILocation.
    /// </summary>
    public interface ILocation
    {
        bool IsLocationEnabled { get; }
        bool IsLocationListening { get; }

        /// <summary>
        /// Starts listening: a fix at most every minimumTime, and only after moving distance.
        /// </summary>
        Task<bool> InitLocationService(TimeSpan minimumTime, double distance, bool includeHeading);
        Task<bool> StopLocationService();

        /// <summary>
        /// Asks for one fix now; it arrives as a "LocationUpdate" message.
        /// </summary>
        Task RequestCurrentPosition();
    }
}
