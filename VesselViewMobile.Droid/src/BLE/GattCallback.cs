/*
 * Receives Android GATT events and passes each one to the owning BLEService_Android after running
 * the base implementation. The service turns these events into state updates and MessagingCenter
 * messages. Connection changes are awaited, so the service can delay and then start service
 * discovery after a long reconnect. RSSI results stop at the base class.
 */
using Android.Bluetooth;
using Android.Runtime;

namespace VesselViewMobile.Droid.BLE
{
    // Forwards the GATT events to the owning BLE service
    public class GattCallback : BluetoothGattCallback
    {
        /// <summary>
        /// Set once in the constructor; every forwarded event goes to this service instance.
        /// </summary>
        private BLEService_Android _parent;

        public GattCallback(BLEService_Android parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Because this is async void, control returns to the caller at the first await in
        /// OnGattStateChanged, and exceptions from it can't be caught by the caller.
        /// </summary>
        public override async void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            base.OnConnectionStateChange(gatt, status, newState);
            await _parent.OnGattStateChanged(gatt, status, newState);
        }

        /// <summary>
        /// The parent's ReadRemoteRssi is not called, so RSSI readings go nowhere.
        /// </summary>
        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            _parent.OnServicesDiscovered(gatt, status);
        }

        /// <summary>
        /// The parent stamps the last-data time here, which keeps its watchdog from triggering a
        /// reconnect.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            _parent.OnCharacteristicChanged(gatt, characteristic);
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            _parent.OnCharacteristicWrite(gatt, characteristic, status);
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            _parent.OnDescriptorWrite(gatt, descriptor, status);
        }
    }
}
