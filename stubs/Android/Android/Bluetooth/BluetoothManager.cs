// Stand-in for Android.Bluetooth.BluetoothManager (Mono.Android): the phone's Bluetooth system service.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public enum ProfileType
    {
        Gatt = 7
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public class BluetoothManager : Java.Lang.Object
    {
        /// <summary>
        /// Made by Context.GetSystemService("bluetooth"), once per process.
        /// </summary>
        internal BluetoothManager()
        {
            Adapter = new BluetoothAdapter();
        }

        public BluetoothAdapter Adapter { get; }

        /// <summary>
        /// The devices this phone has a live link with; only GATT links are made here.
        /// </summary>
        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
        {
            return profile == ProfileType.Gatt ? BluetoothGatt.ConnectedDevices() : new List<BluetoothDevice>();
        }
    }
}
