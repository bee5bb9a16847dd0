/*
 * Describes one BLE service with its characteristics and channel configurations. The constructor
 * initializes Characteristics and Channels but not UserVars, which stays null unless it is
 * assigned.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.DeviceData.Models
{
    public class BLEServiceInfo
    {
        public string Name { get; set; }
        public string UUID { get; set; }
        public List<BLECharacteristicInfo> Characteristics { get; set; }
        public List<ChannelConfigInfo> Channels { get; set; }
        public List<ChannelConfigInfo> UserVars { get; set; }

        public BLEServiceInfo()
        {
            Characteristics = new List<BLECharacteristicInfo>();
            Channels = new List<ChannelConfigInfo>();
        }
    }
}
