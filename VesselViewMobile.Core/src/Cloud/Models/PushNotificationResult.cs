/*
 * Holds the outcome of one push notification; the JsonProperty names map its camelCase JSON keys
 * onto these PascalCase properties.
 */
using System;
using Newtonsoft.Json;

namespace VesselViewMobile.Core.Cloud.Models
{
    public class PushNotificationResult
    {
        [JsonProperty("pushNotificationId")]
        public int PushNotificationId { get; set; }

        [JsonProperty("campaign")]
        public string Campaign { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
    }
}
