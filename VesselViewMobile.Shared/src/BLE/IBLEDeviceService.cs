using System.Collections.Generic;
using System.Threading.Tasks;
using VesselViewMobile.Shared.BLE.Models;

namespace VesselViewMobile.Shared.BLE
{
    /// <summary>
    /// The platform Bluetooth LE link to the module. Results come back through MessagingCenter
    /// under the names in BLEDeviceConstants, sent as IBLEDeviceService.
    /// </summary>
    public interface IBLEDeviceService
    {
        bool IsBluetoothEnabled { get; }
        bool IsModuleConnected { get; }
        bool HadPreviousConnection { get; }

        /// <summary>
        /// False while a disconnect asked for without an alert is running.
        /// </summary>
        bool ShowDisconnectAlert { get; }

        Task BeginScanningForDevices();
        void StopScanningForDevices(bool sendmessage);

        /// <summary>
        /// Scan timeout in seconds.
        /// </summary>
        void SetScanTimeout(int timeout);
        List<string> GetDiscoveredDevices();
        bool IsDeviceInRange(string deviceAddress);

        /// <summary>
        /// Connects again to the last targeted device.
        /// </summary>
        void ConnectToDevice();
        void ConnectToDevice(string deviceAddress);
        Task Disconnect(bool showAlert = true);
        BLEDeviceInfo GetConnectedBLEDevice();

        void DiscoverServices();
        void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify);
        void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate);
        void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data);
        void ReadCharacteristic(string serviceuuid, string charuuid);
    }
}
