/*
 * Each constant's value is spelled exactly like its name, and a MessagingCenter subscriber only
 * hears a message whose name matches the one sent, so both sides should use these constants rather
 * than literals.
 */
namespace VesselViewMobile.Shared.BLE
{
    /// <summary>
    /// MessagingCenter names for what the platform Bluetooth service reports.
    /// </summary>
    public static class BLEDeviceConstants
    {
        /// <summary>
        /// Carries a BLEStates value.
        /// </summary>
        public const string BLE_STATE_CHANGED = "BLE_STATE_CHANGED";
        public const string BLE_DEVICE_DISCOVERED = "BLE_DEVICE_DISCOVERED";
        public const string BLE_DEVICE_DISCOVERED_RSSI = "BLE_DEVICE_DISCOVERED_RSSI";
        public const string BLE_CHARACTERISTIC_CHANGED = "BLE_CHARACTERISTIC_CHANGED";
        public const string BLE_CHARACTERISTIC_WRITE = "BLE_CHARACTERISTIC_WRITE";
        public const string BLE_DESCRIPTOR_WRITE = "BLE_DESCRIPTOR_WRITE";
        public const string BLE_USER_INITIATED_CONNECTION_EVENT = "BLE_USER_INITIATED_CONNECTION_EVENT";
    }
}
