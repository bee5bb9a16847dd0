// Stand-in for Android.Bluetooth.BluetoothGatt (Mono.Android): the phone's GATT client link to one device, answering on the radio's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// Requests return at once; their results come to the callback later on a worker thread, one at
    /// a time and in order, as from Android's binder thread. Requests are queued rather than
    /// refused while one is under way.
    /// </summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        /// <summary>
        /// The Client Characteristic Configuration descriptor a notifying characteristic carries.
        /// </summary>
        const string ClientConfiguration = "00002902-0000-1000-8000-00805f9b34fb";

        static readonly List<BluetoothGatt> _connected = new List<BluetoothGatt>();

        readonly object _gate = new object();
        readonly bool _autoConnect;
        readonly BluetoothGattCallback _callback;
        readonly HashSet<BluetoothGattCharacteristic> _notifying = new HashSet<BluetoothGattCharacteristic>();
        List<BluetoothGattService> _services = new List<BluetoothGattService>();
        Task _radio = Task.CompletedTask;
        bool _wanted;
        bool _isConnected;
        bool _closed;

        internal BluetoothGatt(BluetoothDevice device, bool autoConnect, BluetoothGattCallback callback)
        {
            Device = device;
            _autoConnect = autoConnect;
            _callback = callback;
        }

        public BluetoothDevice Device { get; }

        /// <summary>
        /// The services found by DiscoverServices; empty before.
        /// </summary>
        public IList<BluetoothGattService> Services
        {
            get
            {
                lock (_gate)
                    return _services.ToList();
            }
        }

        internal static IList<BluetoothDevice> ConnectedDevices()
        {
            lock (_connected)
                return _connected.Select(g => g.Device).Distinct().ToList();
        }

        bool IsConnected
        {
            get
            {
                lock (_gate)
                    return _isConnected;
            }
        }

        /// <summary>
        /// Connects, or connects again after a drop; false once closed.
        /// </summary>
        public bool Connect()
        {
            lock (_gate)
            {
                if (_closed)
                    return false;
                _wanted = true;
            }
            Post(TryConnect);
            return true;
        }

        void TryConnect()
        {
            lock (_gate)
            {
                if (!_wanted || _isConnected || _closed)
                    return;
            }
            var module = Device.Module;
            if (!module.InRange || !module.Connect(this, Notified, Lost))
            {
                // An autoConnect link waits for the device and looks for it again every second;
                // a direct one gives up with Android's GATT_ERROR (133).
                if (_autoConnect)
                    Task.Delay(1000).ContinueWith(_ => Post(TryConnect));
                else
                    _callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
                return;
            }
            lock (_gate)
                _isConnected = true;
            lock (_connected)
                _connected.Add(this);
            _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
        }

        public void Disconnect()
        {
            lock (_gate)
                _wanted = false;
            Post(() =>
            {
                if (Drop())
                    _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
            });
        }

        /// <summary>
        /// Ends this client: the link, if still up, drops without a callback, and no callback comes
        /// after.
        /// </summary>
        public void Close()
        {
            lock (_gate)
            {
                _closed = true;
                _wanted = false;
            }
            Drop();
        }

        bool Drop()
        {
            lock (_gate)
            {
                if (!_isConnected)
                    return false;
                _isConnected = false;
            }
            lock (_connected)
                _connected.Remove(this);
            Device.Module.Disconnect(this);
            return true;
        }

        public bool DiscoverServices()
        {
            if (!IsConnected)
                return false;
            Post(() =>
            {
                lock (_gate)
                {
                    if (!_isConnected)
                        return;
                    if (_services.Count == 0)
                        _services = Device.Module.Services.Select(NewService).ToList();
                }
                _callback.OnServicesDiscovered(this, GattStatus.Success);
            });
            return true;
        }

        static BluetoothGattService NewService(WirelessModule.GattService definition)
        {
            var service = new BluetoothGattService(UUID.FromString(definition.Uuid));
            foreach (var c in definition.Characteristics)
            {
                var characteristic = new BluetoothGattCharacteristic(UUID.FromString(c.Uuid));
                if (c.Notifies)
                    characteristic.Descriptors.Add(new BluetoothGattDescriptor(UUID.FromString(ClientConfiguration), characteristic));
                service.Characteristics.Add(characteristic);
            }
            return service;
        }

        /// <summary>
        /// Whether this phone passes on the device's notifications and indications of the
        /// characteristic; the device sends them only once its descriptor asks for them.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_gate)
            {
                if (enable)
                    _notifying.Add(characteristic);
                else
                    _notifying.Remove(characteristic);
            }
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (!IsConnected)
                return false;
            var value = descriptor.GetValue();
            Post(() =>
            {
                var done = Device.Module.WriteDescriptor(this, descriptor.Characteristic.Uuid.ToString(), descriptor.Uuid.ToString(), value);
                _callback.OnDescriptorWrite(this, descriptor, done ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!IsConnected)
                return false;
            var value = characteristic.GetValue();
            Post(() =>
            {
                var done = Device.Module.Write(this, characteristic.Uuid.ToString(), value);
                _callback.OnCharacteristicWrite(this, characteristic, done ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!IsConnected)
                return false;
            Post(() =>
            {
                var value = Device.Module.Read(this, characteristic.Uuid.ToString());
                if (value != null)
                    characteristic.SetValue(value);
                _callback.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.Failure);
            });
            return true;
        }

        public bool ReadRemoteRssi()
        {
            if (!IsConnected)
                return false;
            Post(() => _callback.OnReadRemoteRssi(this, Device.Module.Rssi, GattStatus.Success));
            return true;
        }

        /// <summary>
        /// The device went out of range: the link drops with Android's connection timeout (8).
        /// </summary>
        void Lost()
        {
            Post(() =>
            {
                lock (_gate)
                {
                    if (!_isConnected)
                        return;
                    _isConnected = false;
                }
                lock (_connected)
                    _connected.Remove(this);
                _callback.OnConnectionStateChange(this, (GattStatus)8, ProfileState.Disconnected);
                // An autoConnect client that is not closed connects again once the device is back.
                if (_autoConnect)
                    TryConnect();
            });
        }

        /// <summary>
        /// A notification or indication from the device.
        /// </summary>
        void Notified(string characteristicUuid, byte[] value)
        {
            Post(() =>
            {
                BluetoothGattCharacteristic characteristic;
                lock (_gate)
                {
                    if (!_isConnected)
                        return;
                    characteristic = _services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.ToString() == characteristicUuid);
                    if (characteristic == null || !_notifying.Contains(characteristic))
                        return;
                }
                characteristic.SetValue(value);
                _callback.OnCharacteristicChanged(this, characteristic);
            });
        }

        void Post(Action callback)
        {
            lock (_gate)
            {
                _radio = _radio.ContinueWith(_ =>
                {
                    lock (_gate)
                    {
                        if (_closed)
                            return;
                    }
                    BluetoothAdapter.Report(callback);
                }, TaskScheduler.Default);
            }
        }
    }
}
