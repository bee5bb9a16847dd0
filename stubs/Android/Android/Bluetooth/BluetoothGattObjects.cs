// Stand-in for Android.Bluetooth's GATT attribute classes (Mono.Android): services, characteristics and descriptors as the phone learns them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    /// <summary>
    /// Only Default exists here, while Android also defines NoResponse (1) and Signed (4). The
    /// stub's GATT writes never read WriteType.
    /// </summary>
    public enum GattWriteType
    {
        Default = 2
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        internal List<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
        {
            return Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
        }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        readonly object _gate = new object();
        byte[] _value;

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public IList<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            return Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
        }

        /// <summary>
        /// A copy of the value last written, read or notified; null before any.
        /// </summary>
        public byte[] GetValue()
        {
            // Get and set here copy the array, while Android's characteristic keeps and returns
            // the caller's array itself, so edits to that array show through there but not here.
            lock (_gate)
                return _value?.ToArray();
        }

        public bool SetValue(byte[] value)
        {
            lock (_gate)
                _value = value?.ToArray();
            return true;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        /// <summary>
        /// The values of the Client Characteristic Configuration descriptor (0x2902).
        /// </summary>
        public static IList<byte> EnableNotificationValue { get; } = new ReadOnlyCollection<byte>(new byte[] { 0x01, 0x00 });
        public static IList<byte> EnableIndicationValue { get; } = new ReadOnlyCollection<byte>(new byte[] { 0x02, 0x00 });
        public static IList<byte> DisableNotificationValue { get; } = new ReadOnlyCollection<byte>(new byte[] { 0x00, 0x00 });

        readonly object _gate = new object();
        byte[] _value;

        internal BluetoothGattDescriptor(UUID uuid, BluetoothGattCharacteristic characteristic)
        {
            Uuid = uuid;
            Characteristic = characteristic;
        }

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic Characteristic { get; }

        public byte[] GetValue()
        {
            lock (_gate)
                return _value?.ToArray();
        }

        public bool SetValue(byte[] value)
        {
            lock (_gate)
                _value = value?.ToArray();
            return true;
        }
    }
}
