/*
 * Records a point of interest for the cloud: user, vessel and module ids, a timestamp supplied by
 * the caller, plain latitude and longitude, a type, a picture and a note. The constructor also
 * resolves the device service that supplies DeviceId.
 */
using System;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Cloud.Models
{
    public class LocationMessage
    {
        readonly IDeviceInfo _device;

        public string UserId { get; set; }
        public string DeviceId => _device.Id;
        public string VesselId { get; set; }
        public string ModuleId { get; set; }
        public DateTime TimeStamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Type { get; set; }
        public string Picture { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// These static names are candidate values for Type; the constructor copies messageType as
        /// given, without checking it against them.
        /// </summary>
        public static string TripStart = "tripStart";
        public static string TripEnd = "tripEnd";
        public static string Fish = "fish";
        public static string Hazard = "hazard";
        public static string Location = "location";
        public static string Photo = "photo";


        public LocationMessage(string userId, string vesselId, string moduleId, DateTime timeStamp, double latitude, double longitude, string messageType, string picture, string note)
        {
            UserId = userId;
            VesselId = vesselId;
            ModuleId = moduleId;
            // The timestamp is stored as passed, with no conversion to UTC.
            TimeStamp = timeStamp;
            Latitude = latitude;
            Longitude = longitude;
            Type = messageType;
            Picture = picture;
            Note = note;
            _device = DependencyService.Get<IDeviceInfo>();
        }

    }
}
