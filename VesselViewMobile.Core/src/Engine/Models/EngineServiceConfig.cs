/*
 * EngineServiceConfig lists the channel configurations and user variables for the engine service;
 * DeviceDataService.GetEngineServiceConfig deserializes it from JSON.
 */
using System.Collections.Generic;
using VesselViewMobile.Core.DeviceData.Models;

namespace VesselViewMobile.Core.Engine.Models
{
    public partial class EngineServiceConfig
    {
        public List<ChannelConfigInfo> Channels { get; set; }

		public List<EngineServiceConfigItem> UserVars { get; set; }
    }
}
