/*
 * Builds an engine hours report for the cloud. The constructor stamps the user, profile and module
 * ids and the current UTC time, and starts an empty Data list that callers fill with
 * EngineMessageData entries pairing an engine id with its hours. It also resolves the device
 * service that supplies DeviceId.
 */
using System;
using System.Collections.Generic;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace VesselViewMobile.Core.Cloud.Models
{
    [JsonObject]
    public class EngineMessage
    {
        [JsonIgnore]
        readonly IDeviceInfo _device;

        public string UserId { get; set; }

        /// <summary>
        /// Read from the device service on each access, so serializing the message calls into that
        /// service.
        /// </summary>
        public string DeviceId => _device.Id;

        public string ProfileId { get; set; }

        public string ModuleId { get; set; }

        public DateTime TimeStamp { get; set; }

        public List<EngineMessageData> Data { get; set; }

        /// <summary>
        /// Create a new Engine Message object
        /// </summary>
        public EngineMessage(string userId, string profileId, string moduleId)
        {
            UserId = userId;
            ProfileId = profileId;
            ModuleId = moduleId;
            TimeStamp = DateTime.Now.ToUniversalTime();
            Data = new List<EngineMessageData>();
            _device = DependencyService.Get<IDeviceInfo>();
        }
    }
    [JsonObject]
    public class EngineMessageData
    {
        public int EngineId { get; set; }

        public double Hours { get; set; }

        /// <summary>
        /// The parameterless constructor lets Json.NET create entries when deserializing.
        /// </summary>
        public EngineMessageData()
        {

        }

        public EngineMessageData(int engineId, double hours)
        {
            EngineId = engineId;
            Hours = hours;
        }
    }
}
