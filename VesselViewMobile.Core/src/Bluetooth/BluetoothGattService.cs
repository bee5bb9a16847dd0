/*
 * Abstract base that holds GATT service state for subclasses: an initialized flag, the service
 * description and a descriptor UUID string. It defines no behavior of its own.
 */
using VesselViewMobile.Shared.Data.Models;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Core.DeviceData.Models;

namespace VesselViewMobile.Core.Bluetooth
{
    #region Bluetooth Service
    public abstract class BluetoothGattService
    {
        protected bool _initialized = false;

        public GATTService _gattServiceInfo;
        public string _characteristicDescriptorUUID = "00002902-0000-1000-8000-00805f9b34fb";

        protected BluetoothGattService()
        {
        }
    }
    #endregion Bluetooth Service
}
