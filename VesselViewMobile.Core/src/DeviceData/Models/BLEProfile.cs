/*
 * Describes a BLE device profile: the device name to scan for, a scan timeout and its services.
 * The constructor starts Services as an empty list so callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.DeviceData.Models
{
    public class BLEProfile
    {
        public string Name { get; set; }
        public string DeviceName { get; set; }
        public int ScanTimeout { get; set; }
        public string Version { get; set; }
        public List<BLEServiceInfo> Services { get; set; }
        public BLEProfile()
        {
            Services = new List<BLEServiceInfo>();
        }
    }
}
