/*
 * Receives a decoded fault from the cloud service as pairs of numeric ids and text for fault type,
 * failure type, action, and short and long descriptions.
 */
using System;
using Newtonsoft.Json;

namespace VesselViewMobile.Core.Cloud.Models
{
    /// <summary>
    /// Cloud service response for DecodeFault
    /// </summary>
    [JsonObject]

    public class DecodeFaultResponse
    {
        /// <summary>
        /// Every property uses NullValueHandling.Ignore, so Json.NET skips a JSON null when
        /// deserializing; for the int ids that leaves the default 0, e.g. "code": null gives Code
        /// 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Code { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int FaultTypeId { get; set; }

        /// <summary>
        /// FaultType holds the text that goes with FaultTypeId, and the other id and text pairs
        /// follow the same layout.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String FaultType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int FailureTypeId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FailureType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ActionId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public String Action { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ShortDescriptionId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShortDescription { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int LongDescriptionId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LongDescription { get; set; }
    }
}
