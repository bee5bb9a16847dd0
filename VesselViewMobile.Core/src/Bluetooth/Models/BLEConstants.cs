/*
 * Named string values for Bluetooth connection and engine-data events, held as public static
 * fields.
 */
namespace VesselViewMobile.Core.Bluetooth.Models
{
    public class BLEConstants
    {
        /// <summary>
        /// Instances carry no state, since every member is static and is read through the class
        /// name.
        /// </summary>
        public BLEConstants()
        {
        }

        /// <summary>
        /// The fields are not readonly, so any code can reassign one at runtime and every later
        /// reader sees the new text.
        /// </summary>
        public static string BLE_STATE_CHANGED = "BLE State Changed";
        public static string ENGINE_DATA_CHANGED = "Engine Data Changed";
        public static string ENGINE_DATA_RPM_CHANGED = "Engine Data RPM Changed";
        public static string ENGINE_DATA_VOLTAGE_CHANGED = "Engine Data Voltage Changed";
        public static string ENGINE_DATA_TEMP_CHANGED = "Engine Data Temp Changed";
        public static string ENGINE_DATA_RUNTIME_CHANGED = "Engine Data Runtime Changed";
        public static string ENGINE_DATA_FUEL_CHANGED = "Engine Data Fuel Changed";
        /// <summary>
        /// Holds the same text as ENGINE_DATA_FUEL_CHANGED, so anything that compares or keys on
        /// the text cannot tell the two apart.
        /// </summary>
        public static string ENGINE_DATA_OFFLINE_FUEL_ADJUSTED = "Engine Data Fuel Changed";
        public static string ENGINE_DATA_ACTIVE_ENGINES_CHANGED = "Engine Data Active Engines Changed";
        public static string ENGINE_DATA_OIL_PRESS_CHANGED = "Engine Data Oil Pressure Changed";
        public static string ENGINE_DATA_OIL_TEMP_CHANGED = "Engine Data Oil Temperature Changed";
        public static string ENGINE_DATA_BLOCK_PRESS_CHANGED = "Engine Data Block Pressure Changed";
        public static string ENGINE_DATA_SEAWATER_TEMP_CHANGED = "Engine Data Seawater Temperature Changed";
        public static string BLE_DEVICE_DISCOVERED = "BLE Device Discovered";
        public static string BLE_DEVICE_DISCOVERED_RSSI = "BLE Device Discovered RSSI";
        public static string BLE_CHARACTERISTIC_CHANGED = "BLE Characteristic Changed";
        public static string BLE_CHARACTERISTIC_READ = "BLE Characteristic Read";
        public static string BLE_CHARACTERISTIC_WRITE = "BLE Characteristic Write";
        public static string BLE_DESCRIPTOR_WRITE = "BLE Descriptor Write";
        public static string MODULE_DISCONNECTED = "Module Disconnected";
        public static string FORCED_BLE_DISCONNECT = "BLE Forced Disconnect";
        public static string TRIGGER_BLE_RECONNECT = "Trigger BLE Reconnect";
        public static string RESET_DATA_CHANNELS = "Reset Data Channels";
    }
}
