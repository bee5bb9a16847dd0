/*
 * Describes an app or engine lifecycle event for the cloud. The constructor records the ids, a
 * timestamp supplied by the caller, the position, the app version, the event name and the phone
 * details, and resolves the device service that supplies DeviceId.
 */
using System;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Cloud.Models
{
    public class EventMessage
    {
        readonly IDeviceInfo _device;

        public string DeviceId => _device.Id;
        public string VesselId { get; set; }
        public string ModuleId { get; set; }
        public DateTime TimeStamp { get; set; }
        public GeoJsonPosition GeoJson { get; set; }
        public string AppVersion { get; set; }
        public string Event { get; set; }
        public PhoneInfo Phone { get; set; }
        /// <summary>
        /// These static names are candidate values for Event; the constructor stores whatever
        /// appEvent it receives without checking it against them.
        /// </summary>
        public static string AppStart = "appStart";
        public static string AppStop = "appStop";
        public static string EngineStart = "engineStart";
        public static string EngineStop = "engineStop";
        public static string ModuleConnect = "moduleConnect";
        public static string ModuleDisconnect = "moduleDisconnect";

        public EventMessage(string profileId, string moduleId, DateTime timeStamp, double latitude, double longitude, string appEvent, string appVersion, PhoneInfo phone)
        {
            VesselId = profileId;
            ModuleId = moduleId;
            TimeStamp = timeStamp;
            AppVersion = appVersion;
            // GeoJsonPosition stores longitude first, so latitude 45.0 and longitude -93.0 become
            // Coordinates [-93.0, 45.0] with Type "Point".
            GeoJson = new GeoJsonPosition(latitude, longitude);
            Event = appEvent;
            Phone = phone;
            _device = DependencyService.Get<IDeviceInfo>();
        }

    }
}
