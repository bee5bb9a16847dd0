/*
 * A plain property bag for one channel's configuration, holding the config both as a hex string
 * and as bytes; nothing here keeps the two in step.
 */
using System;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.Profile;

namespace VesselViewMobile.Core.Engine.Models
{
    public class ChannelConfigInfo
    {
        public UInt16 UniversalId { get; set; }
        public string Name { get; set; }
        public Byte Samples { get; set; }
        public UInt16 Rate { get; set; }
        public byte Min { get; set; }
        public byte Max { get; set; }
        public string ConfigHexString { get; set; }
        public byte[] ConfigBytes { get; set; }
    }
}
