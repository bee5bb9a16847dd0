/*
 * Reports vessel fuel and speed figures to the cloud. The constructor stamps the user, profile and
 * module ids and the current UTC time, copies the fuel, distance and speed values, and resolves
 * the device service that supplies DeviceId.
 */
using System;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Cloud.Models
{
    public class VesselMessage
    {
        readonly IDeviceInfo _device;

        public string UserId { get; set; }
        /// <summary>
        /// Read from the device service on every access, including when the message is serialized.
        /// </summary>
        public string DeviceId => _device.Id;
        public string ProfileId { get; set; }
        public string ModuleId { get; set; }
        public DateTime TimeStamp { get; set; }
        public double FuelUsed { get; set; }
        public double FuelOnboard { get; set; }
        public double DistanceToEmpty { get; set; }
        public double TimeToEmpty { get; set; }
        public double MphTopSpeed { get; set; }
        public double MphAvg { get; set; }
        public double MpgAvg { get; set; }

        public VesselMessage(string userId, string profileId, string moduleId, double fuelUsed, double fuelOnboard, double distanceToEmpty,
                           double mphTopSpeed, double mphAvg, double mpgAvg)
        {
            UserId = userId;
            ProfileId = profileId;
            ModuleId = moduleId;
            // DateTime.Now.ToUniversalTime() gives the same instant as DateTime.UtcNow, so the
            // timestamp is in UTC whatever the device's time zone.
            TimeStamp = DateTime.Now.ToUniversalTime();
            FuelUsed = fuelUsed;
            FuelOnboard = fuelOnboard;
            DistanceToEmpty = distanceToEmpty;
            MphTopSpeed = mphTopSpeed;
            MphAvg = mphAvg;
            MpgAvg = mpgAvg;
            _device = DependencyService.Get<IDeviceInfo>();
        }

    }

}
