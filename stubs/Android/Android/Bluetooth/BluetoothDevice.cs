// Stand-in for Android.Bluetooth.BluetoothDevice (Mono.Android): a remote Bluetooth LE device seen by the phone.
using System.Collections.Generic;
using Android.Content;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        static readonly Dictionary<WirelessModule.Module, BluetoothDevice> _devices = new Dictionary<WirelessModule.Module, BluetoothDevice>();

        BluetoothDevice(WirelessModule.Module module)
        {
            Module = module;
        }

        /// <summary>
        /// One device object per remote device, as Android hands out.
        /// </summary>
        internal static BluetoothDevice Of(WirelessModule.Module module)
        {
            lock (_devices)
            {
                if (!_devices.TryGetValue(module, out var device))
                    _devices.Add(module, device = new BluetoothDevice(module));
                return device;
            }
        }

        internal WirelessModule.Module Module { get; }

        public string Name => Module.Name;

        public string Address => Module.Address;

        public Bond BondState => Module.Bonded ? Bond.Bonded : Bond.None;

        /// <summary>
        /// Opens a GATT client to the device; the result of the connection comes to the callback.
        /// With autoConnect the phone waits for the device to come into range.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, autoConnect, callback);
            gatt.Connect();
            return gatt;
        }
    }
}
