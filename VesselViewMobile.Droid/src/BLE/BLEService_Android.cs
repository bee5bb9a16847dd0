using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Runtime;
using AndroidX.Core.Content;
using Java.Lang;
using Java.Util;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Droid.BLE.BLEService_Android))]

namespace VesselViewMobile.Droid.BLE
{
    /// <summary>
    /// Android service for the onboard module: scans, connects, reconnects after dropouts and
    /// reports every state change through MessagingCenter as BLE_STATE_CHANGED.
    /// </summary>
    [Preserve(AllMembers = true)]

    public class BLEService_Android : Java.Lang.Object, IBLEDeviceService, BluetoothAdapter.ILeScanCallback
    {
        #region Member Variables

        // Singleton - Only the first instantiation will create an adapter and manager
        protected static BluetoothAdapter _adapter;
        /// <summary>
        /// Static, so later instances reuse the first manager and adapter. Only the first instance
        /// creates a GattCallback; later ones leave it null until ConnectToDevice makes one.
        /// </summary>
        protected static BluetoothManager _manager;

        // The callback class that listens for various BLE events
        protected GattCallback _gattCallback;

        // List of devices found during a BLE scan, including an associated list with just names, used for commincations with Xamarin forms.
        protected List<BluetoothDevice> _discoveredDevices;
        protected List<string> _deviceNames;

        // Device this process is targeting and connected to
        protected BluetoothDevice _targetDevice;
        protected BluetoothGatt _targetGatt;
        protected string _targetName;
        protected string _targetAddress;

        // BLE state
        protected bool _isScanning;
        /// <summary>
        /// Static and only reset to false by the constructor that creates the manager. The shown
        /// code never sets it to true.
        /// </summary>
        static bool _hadPreviousConnection = false;

        protected string _genericGattServiceUUID;

        // Current BLE state
        protected BLEStates _state;

        // True while soft reconnecting
        private bool _reconnecting;
        /// <summary>
        /// Set by LongReconnect. While true, Disconnect reconnects instead of reporting
        /// DisconnectComplete, and a Connected event triggers service discovery. Cleared once
        /// services are discovered.
        /// </summary>
        private bool _longReconnect;

        // Soft reconnect retry counter
        private int _softReconnectCount = 0;

        // Name and name prefix of the devices reported during a scan
        protected string _deviceFilter = "VesselView Mobile";
        protected string _devicePrefix = "VVM_";

        protected bool _showDisconnectAlert = true;

        // Scan timeout in milliseconds, watchdog timeout in seconds
        protected int _scanTimeout = 10000;
        /// <summary>
        /// Watchdog period in seconds. It is also the silence limit: with 5, a check runs every 5 s
        /// and reconnects once more than 5 s pass without data.
        /// </summary>
        protected int _watchdogTimeout = 5;

        #endregion // End of Member Variables

        #region Constants

        protected const string BLUETOOTH_SYSTEM_SERVICE = "bluetooth";

        #endregion

        #region Timers

        private System.Timers.Timer _scanTimer;
        private System.Timers.Timer _watchdogTimer;

        /// <summary>
        /// Starts at DateTime.MinValue. If the watchdog runs before this is set, the elapsed time
        /// is huge and the first tick reconnects.
        /// </summary>
        private DateTime _lastDataRecieved = new DateTime();

        private bool _watchingData = false;

        #endregion

        public BLEService_Android()
        {

            if (_manager is null)
            {
                // The flag is reset only when the static manager is first created, so it keeps its
                // value across later instances.
                _hadPreviousConnection = false;
                // Obtain BLE adapter and manager from the context if one doesn't already exist
                _manager = (BluetoothManager)global::Android.App.Application.Context.GetSystemService(BLUETOOTH_SYSTEM_SERVICE);

                _adapter = _manager.Adapter;

                _gattCallback = new GattCallback(this);
            }
            

            // Timers belong to each instance even though the adapter is shared, so every instance
            // needs its own.
            SetTimers();
        }

        #region Timeout Methods

        // By default the scan is setup to fail after 10 seconds.
        private void SetTimers()
        {

            // Fires once per scan. ResetScanTimer restarts it for each new scan.
            _scanTimer = new System.Timers.Timer(_scanTimeout) { AutoReset = false };
            _scanTimer.Elapsed += ScanTimer_Elapsed;

            // Repeats until StopWatchdog runs, so a connection that stays silent keeps calling
            // Reconnect on every tick.
            _watchdogTimer = new System.Timers.Timer(_watchdogTimeout * 1000) { AutoReset = true };
            _watchdogTimer.Elapsed += _watchdogTimer_Elapsed;

        }

        /// <summary>
        /// async void because it is an event handler; an exception thrown by Reconnect is not
        /// returned to any caller.
        /// </summary>
        private async void _watchdogTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Sanity check: has the timer on the device actually elapsed between data ticks?
            double elapsedTime = (DateTime.Now - _lastDataRecieved).TotalSeconds;
            SystemLog.Instance.Debug("***elapsed time = ***" + elapsedTime.ToString());
            // Compared in seconds, since _watchdogTimeout is in seconds and is not the millisecond
            // timer interval.
            if (elapsedTime > (_watchdogTimeout))
            {
                SystemLog.Instance.Debug("***No Data in received!!! Try Reconnect***");
                // If we have waited longer than x seconds, attempt to reconnect.
                await Reconnect();
            }
        }

        // No device was found during the scan
        private void ScanTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Timer events run on a thread-pool thread, so the scan stop and state change are
            // moved to the UI thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (_isScanning)
                {
                    StopScanningForDevices(false);
                    // A connection may begin during the scan. Only states ordered before
                    // Connecting are replaced with ScanTimout, so a connection in progress is not
                    // reported as a timeout.
                    if (_state < BLEStates.Connecting)
                    {
                        UpdateBLEState(BLEStates.ScanTimout);
                    }
                }
            });
        }

        #endregion


        #region BLE Scanning

        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            // Devices are deduplicated by address. Repeated advertisements from the same module
            // are reported only once per scan.
            if (!DeviceExistsInDiscoveredList(device))
            {
                // Unnamed devices are skipped entirely. They are not recorded, so they can be seen
                // and skipped again on later callbacks.
                if (!string.IsNullOrEmpty(device.Name))
                {
                    _discoveredDevices.Add(device);
                    _deviceNames.Add(device.Name);
                    // Every named device is recorded so it can be connected to by address, but
                    // only devices matching the filter are sent to the shared app.
                    if (CheckForDevice(device))
                    {
                        SendDeviceDiscoveredwithRSSI(device.Name, device.Address, rssi);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike OnLeScan, this reports every named device without applying the name filter.
        /// </summary>
        public void OnScanResult(ScanResult result)
        {
            if (!DeviceExistsInDiscoveredList(result.Device))
            {
                if (!string.IsNullOrEmpty(result.Device.Name))
                {
                    _discoveredDevices.Add(result.Device);
                    _deviceNames.Add(result.Device.Name);
                    SendDeviceDiscoveredwithRSSI(result.Device.Name, result.Device.Address, result.Rssi);
                }
            }
        }

        private void SendDeviceDiscovered(string device)
        {
            MessagingCenter.Send<IBLEDeviceService, string>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED, device);
        }

        private void SendDeviceDiscoveredwithRSSI(string device, string address, int rssi)
        {
            BLEDeviceInfo info = new BLEDeviceInfo(device, address, rssi);
            MessagingCenter.Send<IBLEDeviceService, BLEDeviceInfo>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI, info);
        }

        protected bool DeviceExistsInDiscoveredList(BluetoothDevice device)
        {
            foreach (BluetoothDevice dev in _discoveredDevices)
            {
                if (device.Address == dev.Address)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A device matches on the exact filter name or on the prefix. An empty filter matches
        /// nothing, the prefix included.
        /// </summary>
        private bool CheckForDevice(BluetoothDevice device)
        {
            if (!string.IsNullOrEmpty(_deviceFilter))
            {
                if (string.Equals(device.Name, _deviceFilter) || device.Name.StartsWith(_devicePrefix))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region BLE Callback Methods

        public async Task OnGattStateChanged(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, ProfileState newState)
        {
            switch (newState)
            {
                case ProfileState.Disconnected:
                    // Reports a state only; it does not close the handle and does not reconnect.
                    // Recovery is driven by the watchdog.
                    UpdateBLEState(BLEStates.Disconnected);
                    break;
                case ProfileState.Connecting:
                    UpdateBLEState(BLEStates.Connecting);
                    break;
                case ProfileState.Connected:
                    SetConnectedDevice(gatt);
                    UpdateBLEState(BLEStates.Connected);

                    // Special case designed to resolve Android's GattStatus 133 error during soft reconnect.
                    // After the soft reconnect the process was able to connect but the services were not being discovered.
                    // Solution was to ditch the gatt connection and start over with a new object.  Process seems a little
                    // heavy for this, but it works.
                    if (_longReconnect)
                    {
                        await Task.Delay(100);
                        DiscoverServices();
                    }
                    break;
                case ProfileState.Disconnecting:
                    UpdateBLEState(BLEStates.Disconnecting);
                    break;
                default:
                    break;
            }
        }

        private void SetConnectedDevice(BluetoothGatt gatt)
        {
            _targetDevice = gatt.Device;
            _targetGatt = gatt;
            _targetName = _targetDevice.Name;
            _targetAddress = _targetDevice.Address;
        }

        public void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            TestServices();
            // Ends the hard reconnect cycle, so later Connected events do not start discovery
            // again.
            if (_longReconnect)
            {
                _longReconnect = false;
            }

            UpdateBLEState(BLEStates.ConnectedAndReady);
        }

        private void TestServices()
        {
            foreach (BluetoothGattService service in _targetGatt.Services)
            {
                string uuid = service.Uuid.ToString();
                // 0x1800 is the standard Generic Access service, so its full UUID begins with this
                // prefix.
                if (uuid.StartsWith("00001800"))
                {
                    _genericGattServiceUUID = uuid;
                }
            }
        }

        /// <summary>
        /// Runs on a binder thread. Subscribers get the characteristic's current value at the
        /// moment of the callback.
        /// </summary>
        public void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            data.UUID = characteristic.Uuid.ToString();
            data.Data = characteristic.GetValue();
            _lastDataRecieved = DateTime.Now;

            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED, data);
        }

        public void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            data.UUID = characteristic.Uuid.ToString();
            data.Data = characteristic.GetValue();
            data.Status = status.ToString();

            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE, data);
        }

        public void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            data.UUID = descriptor.Characteristic.Uuid.ToString();
            data.Data = descriptor.Characteristic.GetValue();
            data.Status = status.ToString();
            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_DESCRIPTOR_WRITE, data);
        }

        public void ReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {

        }

        #endregion // BLE Callback Methods      

        #region BLEDevice Service

        public bool HadPreviousConnection
        {
            get
            {
                return _hadPreviousConnection;
            }
        }

        public bool ShowDisconnectAlert
        {
            get
            {
                return _showDisconnectAlert;
            }
        }
        

        // True if the BLE adaptor is on
        public bool IsBluetoothEnabled
        {
            get
            {
                return _adapter != null && _adapter.IsEnabled;
            }
        }

        public bool IsModuleConnected
        {
            get
            {

                // On Android 12 and later the Bluetooth permission must be granted before the connected devices can be queried.
                // The module counts as connected only if the targeted device is among the connected GATT devices.
                if (_adapter != null)
                {
                    // From Android 12 (API 31), listing connected devices needs the Bluetooth
                    // permission. Without it the property answers false instead of querying.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                    {
                        // Blocks on .Result, which waits synchronously for the permission check.
                        if (Permissions.CheckStatusAsync<BLEPermission>().Result != PermissionStatus.Granted)
                        { 
                            return false;
                        }
                        
                        
                    }




                    IList<BluetoothDevice> connected = _manager.GetConnectedDevices(ProfileType.Gatt);
                    if (connected.Count > 0)
                    {
                        foreach (BluetoothDevice dev in connected)
                        {
                            // The target must match on both name and address, so a different
                            // device with the same name does not count.
                            if (string.Equals(_targetName, dev.Name))
                            {
                                if (string.Equals(_targetAddress, dev.Address))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    return false;
                }

                return false;
            }
        }

        public string GenericGATTServiceUUID
        {
            get
            {
                return _genericGattServiceUUID;
            }
        }

        // Begin looking for the targeted device
        public async Task BeginScanningForDevices()
        {
            // New lists on every scan, so devices from an earlier scan can no longer be found by
            // ConnectToDevice(string) or IsDeviceInRange.
            _discoveredDevices = new List<BluetoothDevice>();
            _deviceNames = new List<string>();
            // Android 12 and later scan only with the Bluetooth permission, which nothing else asks for.
            await Permissions.RequestAsync<BLEPermission>();
            _isScanning = true;
            UpdateBLEState(BLEStates.Scanning);

            _adapter.StartLeScan(this);            
            ResetScanTimer(); // Stop and start scan timer.
        }

        private void ResetScanTimer()
        {
            _scanTimer.Stop();
            _scanTimer.Start();
        }

        public List<string> GetDiscoveredDevices()
        {
            // Returns the live list, which later scan callbacks keep adding to.
            return _deviceNames;
        }

        // Things can get nasy on the Android if this is done improperly.  To complete a proper disconnect you should close the 
        // GATT handle....but then you need to create a new handle to Reconnect....means calling the callback constructor again and some 
        // other house keeping.
        public async Task Disconnect(bool showAlert = true)
        {
            // Held only while the disconnect runs and read through ShowDisconnectAlert; it is
            // always restored to true on exit.
            _showDisconnectAlert = showAlert;
            if (!_longReconnect)
            {
                StopWatchdog();
            }

            if (_targetGatt != null)
            {
                // When no alert is to be shown, signal a user initiated connection event.
                if (!showAlert)
                {
                    MessagingCenter.Send<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, true);
                }
               
                UpdateBLEState(BLEStates.Disconnecting);
                _targetGatt.Disconnect();
               
                // Gives the stack time to finish the disconnect before the handle is closed.
                // Closing too early can leave the link half open.
                await Task.Delay(500);
                _targetGatt.Close();
                // Dropping the callback forces ConnectToDevice to build a new one, so the next
                // connection starts on a fresh GATT handle.
                CleanUpOnDisconnect();
                
                if (_longReconnect)
                {
                    await Task.Delay(500);
                    // Hard reconnect path: reconnects to the remembered _targetDevice and skips
                    // DisconnectComplete.
                    ConnectToDevice();
                }
                else
                {
                    UpdateBLEState(BLEStates.DisconnectComplete);
                }
            }
            _showDisconnectAlert = true;
        }

        private void CleanUpOnDisconnect()
        {
            _gattCallback = null;
           
        }

        public void ConnectToDevice()
        {
            if (_targetDevice != null)
            {
                ConnectToDevice(_targetDevice);
            }
        }

        public void ConnectToDevice(string deviceAddress)
        {
            // If no discovered device matches, the previous target is kept and reconnected.
            foreach (BluetoothDevice device in _discoveredDevices)
            {
                if (string.Equals(device.Address, deviceAddress))
                {
                    _targetDevice = device;
                    break;
                }
            }
            ConnectToDevice();
        }

        public bool IsDeviceInRange(string deviceAddress)
        {
            return _discoveredDevices.Any(d => d.Address == deviceAddress);
        }

        public void ConnectToDevice(BluetoothDevice device)
        {
            // Sends false, which marks this connection as not user initiated. Disconnect(false)
            // sends true.
            MessagingCenter.Send<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, false);
            if(_gattCallback == null)
                _gattCallback = new GattCallback(this);

            // autoConnect is true, so Android waits for the device to come into range instead of
            // failing fast.
            device.ConnectGatt(global::Android.App.Application.Context, true, _gattCallback);
            if (device.BondState == global::Android.Bluetooth.Bond.Bonded)
            {                

                // For a bonded device AutoConnection is reported first and then immediately
                // replaced by Connecting.
                UpdateBLEState(BLEStates.AutoConnection);
            }

            UpdateBLEState(BLEStates.Connecting);
        }

        // Walk the services and characteristics of the known good device
        public void DiscoverServices()
        {
            if (_targetGatt != null)
            {
                _targetGatt.DiscoverServices();
            }
        }

        // Turn on/off forward incoming messages from the making them available via message notification.
        public void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify)
        {
            if (_targetGatt != null)
            {
                BluetoothGattCharacteristic charNotify = GetCharacteristic(serviceuuid, charuuid);
                if (charNotify != null)
                {
                    // Get any descriptor in this Characteristic, User should know which to expect since every characteristic can have its unique data
                    // The main descriptor we will always use is the one the will notify of incoming bytes
                    BluetoothGattDescriptor descriptor = GetCharcteristicDescriptor(charNotify, descriptoruuid);
                    if (descriptor != null)
                    {
                        // Notifications are enabled locally even when notify is false. Only the
                        // descriptor write turns them off on the module.
                        _targetGatt.SetCharacteristicNotification(charNotify, true);
                        byte[] data;
                        if (notify == true)
                        {
                            data = new byte[BluetoothGattDescriptor.EnableNotificationValue.Count];
                            BluetoothGattDescriptor.EnableNotificationValue.CopyTo(data, 0);
                        }
                        else
                        {
                            data = new byte[BluetoothGattDescriptor.DisableNotificationValue.Count];
                            BluetoothGattDescriptor.DisableNotificationValue.CopyTo(data, 0);
                        }

                        descriptor.SetValue(data);
                        // Write the metadata on the module that says we want to be notified if bytes are seen (of a particlar service and constructing particular bytes)
                        _targetGatt.WriteDescriptor(descriptor);
                    }
                }
            }
        }

        // Find the descriptor of a characteristic by its UUID
        private BluetoothGattDescriptor GetCharcteristicDescriptor(BluetoothGattCharacteristic c, string duuid)
        {
            if (c != null)
            {
                foreach (BluetoothGattDescriptor d in c.Descriptors)
                {
                    if (string.Equals(d.Uuid.ToString(), duuid))
                    {
                        return d;
                    }
                }
            }
            return null;
        }

        public void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate)
        {
            if (_targetGatt != null)
            {
                BluetoothGattCharacteristic charNotify = GetCharacteristic(serviceuuid, charuuid);
                if (charNotify != null)
                {
                    _targetGatt.SetCharacteristicNotification(charNotify, indicate);
                    // Unlike SetCharacteristicNotification, a missing descriptor is not checked
                    // here.
                    BluetoothGattDescriptor descriptor = charNotify.GetDescriptor(UUID.FromString(descriptoruuid));
                    byte[] data;
                    if (indicate)
                    {
                        data = new byte[BluetoothGattDescriptor.EnableIndicationValue.Count];
                        BluetoothGattDescriptor.EnableIndicationValue.CopyTo(data, 0);
                    }
                    else
                    {
                        // Turning indication off writes the standard disable value, which is
                        // shared by notifications and indications.
                        data = new byte[BluetoothGattDescriptor.DisableNotificationValue.Count];
                        BluetoothGattDescriptor.DisableNotificationValue.CopyTo(data, 0);
                    }
                    descriptor.SetValue(data);
                    _targetGatt.WriteDescriptor(descriptor);
                }
            }
        }

        // Find the characteristic at hand based on the UUID
        private BluetoothGattCharacteristic GetCharacteristic(string serviceuuid, string uuid)
        {
            foreach (BluetoothGattService s in _targetGatt.Services)
            {
                if (string.Equals(s.Uuid.ToString(), serviceuuid))
                {
                    BluetoothGattCharacteristic c = s.GetCharacteristic(UUID.FromString(uuid));
                    if (c != null)
                    {
                        return c;
                    }
                }
            }

            return null;
        }



        // Set the name of the device to connect to
        public void SetDeviceFilter(string filter)
        {
            _deviceFilter = filter;
        }

        public void SetScanTimeout(int timeout)
        {
            // The value is taken in seconds. The scan timer was built in SetTimers, so the new
            // value applies only to timers created afterward.
            _scanTimeout = timeout * 1000;
        }

        // Things we leave running are very/extremely costly in battery usage;  BLE connected alone
        // doesn't seem to drain the battery as quickly.
        public void StopScanningForDevices(bool sendmessage)
        {
            _isScanning = false;
            _scanTimer.Stop();

            _adapter.StopLeScan(this);
            if (sendmessage)
            {
                UpdateBLEState(BLEStates.Idle);
            }
        }

        // Send some bytes of interest to one of the characteristics that understand incoming bytes
        public void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data)
        {
            // When the service or characteristic is missing, the method silently does nothing.
            foreach (BluetoothGattService s in _targetGatt.Services)
            {
                if (string.Equals(s.Uuid.ToString(), serviceuuid))
                {
                    BluetoothGattCharacteristic c = s.GetCharacteristic(UUID.FromString(charuuid));
                    if (c == null)
                    {
                        break;
                    }
                    c.WriteType = GattWriteType.Default;
                    c.SetValue(data); // data would normally be created already converted to bytes from you own code
                    _targetGatt.WriteCharacteristic(c);
                    return;
                }
            }
        }

        // Request the characteristic udpate
        public void ReadCharacteristic(string serviceuuid, string charuuid)
        {
            foreach (BluetoothGattService s in _targetGatt.Services)
            {
                if (string.Equals(s.Uuid.ToString(), serviceuuid))
                {
                    BluetoothGattCharacteristic c = s.GetCharacteristic(UUID.FromString(charuuid));
                    if (c == null)
                    {
                        break;
                    }
                    _targetGatt.ReadCharacteristic(c);
                    return;
                }
            }
        }

        public BLEDeviceInfo GetConnectedBLEDevice()
        {
            if (!IsModuleConnected)
            {
                return null;
            }

            // RSSI is reported as 0 because it is not measured here.
            BLEDeviceInfo info = new BLEDeviceInfo(_targetDevice.Name, _targetDevice.Address, 0);

            return info;
        }

        private void PollRSSI()
        {
            if (_targetGatt != null)
            {
                _targetGatt.ReadRemoteRssi();
            }
        }

        // Attempt to reconnect, based on the last module we were talking to.  Useful for recovering from signal
        // drops, or being called from the OnDisconnected process.
        public async Task Reconnect()
        {
            _reconnecting = true;
            // Soft reconnect was not meant to be repeated.  Something is wrong if it continues to fail.
            // Escalate to hard reconnect.
            if (_softReconnectCount == 2)
            {
                _softReconnectCount = 0;
                _reconnecting = false;
                await LongReconnect();
                // The hard reconnect gets a full watchdog period too, as the soft path does.
                _lastDataRecieved = DateTime.Now;
                return;
            }

            // Soft Reconnect
            if (_targetGatt != null)
            {
                _targetGatt.Connect();
                // Resetting the data timestamp gives the reconnect one full watchdog period before
                // another attempt is made.
                _lastDataRecieved = DateTime.Now;
                _softReconnectCount++;
            }
            
        }

        private async Task LongReconnect()
        {
            SystemLog.Instance.Debug("***Soft Reconnect failed.  Doing HardReconnect***");
            // Set before Disconnect, which reads it to decide whether to reconnect afterward.
            _longReconnect = true;
            // Also soft reconnect (by closing connection 0x133 error).
            await Disconnect(false);            
        }

        public async Task StartWatchdog()
        {
            // Stopping first restarts the interval, so a call in mid-period does not fire early.
            _watchdogTimer.Stop();

            _watchdogTimer.Start();
            _watchingData = true;
        }

        private void StopWatchdog()
        {
            _watchdogTimer.Stop();
            _watchingData = false;
        }

        private void UpdateBLEState(BLEStates state)
        {
            _state = state;

            MessagingCenter.Send<IBLEDeviceService, BLEStates>(this, BLEDeviceConstants.BLE_STATE_CHANGED, _state);
        }
        #endregion
    }
}
