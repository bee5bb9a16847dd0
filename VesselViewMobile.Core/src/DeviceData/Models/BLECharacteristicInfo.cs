/*
 * Describes one BLE characteristic: its service, characteristic and descriptor UUIDs, whether it
 * notifies, whether it is read or written, and a raw data buffer.
 */
namespace VesselViewMobile.Core.DeviceData.Models
{
    public class BLECharacteristicInfo
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public string VardecName { get; set; }
        public string ServiceUUID { get; set; }
        public string CharacteristicUUID { get; set; }
        public string DescriptorUUID { get; set; }
        public bool Notify { get; set; }
        public CharacteristicType Type { get; set; }
        public byte[] Data { get; set; }
    }

    public enum CharacteristicType
    {
        Read,
        Write
    }
}
