/*
 * Holds channel configurations. For each channel it records its identifiers, sample count, rate,
 * byte-sized min and max, and its config both as a hex string and as bytes. No conversion between
 * ConfigHexString and ConfigBytes happens in these classes.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.DeviceData.Models
{
    public class ChannelConfigData
    {
        public List<ChannelConfigInfo> ChannelConfigs { get; set; }

        public ChannelConfigData()
        {
            ChannelConfigs = new List<ChannelConfigInfo>();
        }
    }

    public class ChannelConfigInfo
    {
        public int ChannelID { get; set; }
        public string VardecName { get; set; }
        public ushort UniversalID { get; set; }
        public byte Samples { get; set; }
        public ushort Rate { get; set; }
        public byte Min { get; set; }
        public byte Max { get; set; }
        public string ConfigHexString { get; set; }
        public byte[] ConfigBytes { get; set; }
    }
}
