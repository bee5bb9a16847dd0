/*
 * Wraps the list of converted data items that DeviceDataService caches.
 */
using System.Collections.Generic;

namespace VesselViewMobile.Core.DeviceData.Models
{
    public class SmartCraftData
    {
        public List<SmartCraftDataItem> DataItems { get; set; }
    }
}
