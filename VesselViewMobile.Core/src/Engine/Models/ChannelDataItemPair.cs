/*
 * Pairs a BLE characteristic description with a SmartCraft data item; it has no behaviour.
 */
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceData.Models;

namespace VesselViewMobile.Core.Engine.Models
{
    public class ChannelDataItemPair
    {
        public BLECharacteristicInfo Channel { get; set; }
        public SmartCraftDataItem SCDataItem { get; set; }
    }
}
