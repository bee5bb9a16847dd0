/*
 * Wraps one platform BLE device service and turns its events into app-level messages and the
 * connection workflow. Events from the device service arrive with IBLEDeviceService as sender and
 * are resent with IBLEService as sender, which is the sender type the message broker listens for.
 * State changes drive the connection sequence. Connected or ServiceDiscovery_Complete starts
 * service discovery. Subscribed or ConnectedAndReady sets up the module service, turns
 * broadcasting off, requests page configuration and disables fault alerts. It then either starts
 * the engine service right away, when the current boat profile is complete, or asks the module to
 * verify its ID. The completion message from that check sets the application type and then starts
 * the engine service. Disconnected reconnects to the last reported device unless the user started
 * the disconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Core.Bluetooth.Models;
using Xamarin.Forms;
using GenericDataAccess.ConnectedModules;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Faults;
using GenericDataAccess;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.Profile;

[assembly: Dependency(typeof(VesselViewMobile.Core.Bluetooth.BLEService))]

namespace VesselViewMobile.Core.Bluetooth
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BLEService : IBLEService
    {
        /// <summary>
        /// Static and shared by every instance; SetUpBLE fetches it only while it is still null.
        /// The broker is assigned in that same branch.
        /// </summary>
        private static IBLEDeviceService _BLEDeviceService;  // Singleton variable
        private IBLEMessageBroker _broker;

        private IEngineService _engineService;
        private IModuleService _moduleService;

        /// <summary>
        /// Updated from BLE_USER_INITIATED_CONNECTION_EVENT; while true, a Disconnected state does
        /// not trigger a reconnect.
        /// </summary>
        private bool _userDisconnected;

        /// <summary>
        /// Public flag set to true at the start of SubscribeToMessages and to false in
        /// UnsubscribeFromMessages.
        /// </summary>
        public bool IsSubscribed;


        public BLEService()
        {
            SetUpBLE();

            UnsubscribeFromMessages();  // auto unsubscribe in case we didn't earlier
            SubscribeToMessages();
        }

        private void SetUpBLE()
        {
            if (_BLEDeviceService == null)
            {
                _broker = DependencyService.Get<IBLEMessageBroker>();
                _BLEDeviceService = DependencyService.Get<IBLEDeviceService>();
                // The scan timeout is applied only once, when the device service is first
                // obtained.
                _BLEDeviceService.SetScanTimeout(10);
            }
        }


        public void SubscribeToMessages()
        {
            IsSubscribed = true;
            // MessagingCenter invokes the callback as a plain Action, so this async lambda runs as
            // async void. Overlapping state changes can therefore run their sequences at the same
            // time.
            MessagingCenter.Subscribe<IBLEDeviceService, BLEStates>(this, BLEDeviceConstants.BLE_STATE_CHANGED, async(sender, arg) =>
            {
                await BLEDeviceService_StateChanged(arg);
            });
            MessagingCenter.Subscribe<IBLEDeviceService, BLEDeviceInfo>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI, (sender, arg) =>
            {
                BLEDeviceService_DeviceDiscoveredRSSI(arg);
            });
            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED, (sender, arg) =>{
                BLEDeviceService_CharacteristicChanged(arg);
            });
            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE, (sender, arg) =>{
                BLEDeviceService_CharacteristicWrite(arg);
            });
            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_DESCRIPTOR_WRITE, (sender, arg) =>{
                BLEDeviceService_DescriptorWrite(arg);
            });
            // Runs after the module reports that ID verification is complete. The application type
            // is set first, then the engine service is initialized.
            MessagingCenter.Subscribe<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE, async(sender, arg) =>
            {
                await SetModuleApplicationType();
                await StartEngineService();
            });
            MessagingCenter.Subscribe<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, (sender, arg) => {
                // Records the flag carried by the event; it is read only by the Disconnected
                // branch of the state handler.
                _userDisconnected = arg;
            });
        }

        public void UnsubscribeFromMessages()
        {
            IsSubscribed = false;
            MessagingCenter.Unsubscribe<IBLEDeviceService, BLEStates>(this, BLEDeviceConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IBLEDeviceService, BLEDeviceInfo>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI);
            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED);
            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE);
            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_DESCRIPTOR_WRITE);
            MessagingCenter.Unsubscribe<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE);
            MessagingCenter.Unsubscribe<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT);
        }

        #region BLE Events Functions

        private void BLEDeviceService_DeviceDiscoveredRSSI(BLEDeviceInfo device)
        {
            // Converts the device record into an IDeviceInfo through the factory before it is
            // rebroadcast.
            IDeviceInfo info = DependencyService.Get<IDataObjectFactory>().CreateDeviceInfo(device.Name, device.Address, device.RSSI);

            MessagingCenter.Send<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, info);
        }


        private async Task BLEDeviceService_StateChanged(BLEStates state)
        {
            // Every state is announced first, as its upper-case name; for example
            // BLEStates.Connected is sent as "CONNECTED".
            MessagingCenter.Send<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, state.ToString().ToUpperInvariant());
            switch(state)
            {
                case BLEStates.ServiceDiscovery_Complete:
                case BLEStates.Connected:
                    {
                        StartServiceDiscovery();
                    }
                    break;
                case BLEStates.Subscribed:
                case BLEStates.ConnectedAndReady:
                    {
                        // Fixed order: module setup and broadcast-off, then fault alerts disabled,
                        // then module data or engine start.
                        await StartModuleService();
                        await AssumeBondedDeviceFix();
                        await GetModuleData();
                    }
                    break;
                case BLEStates.Disconnected:
                    {
                        // Listeners are told of the disconnect before the reconnect decision is
                        // made.
                        MessagingCenter.Send<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, state.ToString().ToUpperInvariant());
                        IDeviceInfo info = GetConnectedDeviceInfo();
                        // No reconnect when the device service reports no connected device or the
                        // disconnect was user-initiated.
                        if (info == null || _userDisconnected)
                            break;

                        // Reconnects by the address the device service still reports as connected.
                        ConnectToDevice(info.Address);
                    }
                    break;

                case BLEStates.ReadComplete:
                case BLEStates.Subscribing:
                case BLEStates.Unsubscribed:
                case BLEStates.WriteComplete:
                case BLEStates.Connecting:
                case BLEStates.CharacteristicsDiscovered:
                // These states produce only the BLE_STATE_CHANGED message sent above.
                default:
                    {
                    }
                    break;
            }
        }

        private void BLEDeviceService_CharacteristicChanged(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED, bcd);
        }

        private void BLEDeviceService_CharacteristicRead(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_READ, bcd);
        }

        private void BLEDeviceService_CharacteristicWrite(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE, bcd);
        }

        private void BLEDeviceService_DescriptorWrite(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE, bcd);
        }

        #endregion BLE Events Functions

        #region Public Exposed Functions

        public bool IsBluetoothEnabled
        {
            get { return _BLEDeviceService.IsBluetoothEnabled; }
        }
        public bool IsModuleConnected
        {
            get { return _BLEDeviceService.IsModuleConnected; }
        }
        public bool HadPreviousConnection {
            get { return _BLEDeviceService.HadPreviousConnection; } }

        public IDeviceInfo GetConnectedDeviceInfo()
        {
            BLEDeviceInfo device = _BLEDeviceService.GetConnectedBLEDevice();

            if (device == null)
                return null;

            IDeviceInfo info = DependencyService.Get<IDataObjectFactory>().CreateDeviceInfo(
                device.Name, device.Address, device.RSSI);

            return info;
        }

        public async Task StartScanning()
        {
            await _BLEDeviceService.BeginScanningForDevices();
        }

        public void StartServiceDiscovery()
        {
            _BLEDeviceService.DiscoverServices();
        }
        public void StopScanning()
        {
            _BLEDeviceService.StopScanningForDevices(false);
        }

        /// <summary>
        /// A null or empty address calls the parameterless connect, which leaves the choice of
        /// device to the device service.
        /// </summary>
        public void ConnectToDevice(string deviceAddress)
        {
            if (string.IsNullOrEmpty(deviceAddress))
                _BLEDeviceService.ConnectToDevice();
            else
                _BLEDeviceService.ConnectToDevice(deviceAddress);
        }

        public bool IsDeviceInRange(string deviceAddress)
        {
            return _BLEDeviceService.IsDeviceInRange(deviceAddress);
        }

        public void WriteCharacteristic(BLECharacteristicInfo bleCharacteristicInfo)
        {
            _BLEDeviceService.WriteCharacteristic(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.Data);
        }
        public void ReadCharacteristic(BLECharacteristicInfo bleCharacteristicInfo)
        {
            _BLEDeviceService.ReadCharacteristic(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID);
        }
        /// <summary>
        /// The indicate flag chooses between indication and notification, and the Notify field is
        /// passed through as the enable value for either.
        /// </summary>
        public void SetCharacteristicNotification(BLECharacteristicInfo bleCharacteristicInfo, bool indicate)
        {
            if(indicate)
                _BLEDeviceService.SetCharacteristicIndicate(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.DescriptorUUID, bleCharacteristicInfo.Notify);
            else
                _BLEDeviceService.SetCharacteristicNotification(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.DescriptorUUID, bleCharacteristicInfo.Notify);
        }

        public List<string> GetDiscoveredDevices()
        {
            return _BLEDeviceService.GetDiscoveredDevices();
        }

        /// <summary>
        /// Order is broadcast-off (skipped when no module service exists yet), last-connection time
        /// stamped on the profile, device disconnect, then all active faults cleared. Nothing
        /// happens while the device service is null.
        /// </summary>
        public async Task Disconnect(bool showAlert = true, bool turnOffBroadcast = true)
        {
            if (_BLEDeviceService != null)
            {
                
                //Turn off Broadcast Mode
                if (turnOffBroadcast)
                {
                    await TurnOffBroadcasting();
                }

                // When there is no current profile, the null-conditional skips the timestamp.
                DependencyService.Get<IProfileService>().Current?.SetLastConnection(DateTimeOffset.UtcNow);
                    
                await _BLEDeviceService.Disconnect(showAlert);
                DependencyService.Get<IFaultService>().ClearAllActiveFaults();
            }
        }

        /// <summary>
        /// Force disconnect
        /// </summary>
        /// <returns></returns>
        private async Task ForceDisconnect()
        {
            await Disconnect(showAlert: true);
        }

        public void SetLastConnectedDevice()
        {
            // Stores the connected address, or null when no device is connected, under the
            // "LastConnection" property.
            DependencyService.Get<IRepositoryHelper>().SetProperty("LastConnection", GetConnectedDeviceInfo()?.Address);
        }
        #endregion Public Exposed Functions

        #region Module Management Functions

        private async Task StartModuleService()
        {
            // Fetched again and Setup is called each time the state reaches Subscribed or
            // ConnectedAndReady.
            _moduleService = DependencyService.Get<IModuleService>();
            _moduleService.Setup();

            await TurnOffBroadcasting();
            await Task.Delay(100);

            await GetDefaultPageChannelConfig();
        }
        private async Task GetDefaultPageChannelConfig()
        {
            await _moduleService.GetDefaultPageConfig(0, 3);
            await Task.Delay(500);
        }
        private async Task TurnOffBroadcasting()
        {
            // Before the module service exists this returns at once, without the delay.
            if (_moduleService!=null)
            {
                await _moduleService.TurnOffBroadCasting();
                await Task.Delay(500);
            }
        }
        private async Task TurnOnBroadcasting()
        {
            if (_moduleService != null)
            {
                await _moduleService.TurnOnBroadCasting();
                await Task.Delay(500);
            }
        }
        private async Task AssumeBondedDeviceFix()
        {
            // Any exception is only logged, so the state handler goes on to GetModuleData.
            try
            {
                IFaultService faults = DependencyService.Get<IFaultService>();

                //For bonded bluetooth connections we cannot see the alarm fault
                //right away. When a timeout ocurrs, the phone will
                //assume a device is bonded and will skip the alarm pairing code
                //screen. For this reason we need to disable the faults and 
                //check for faults after the module id is complete.
                await Task.Delay(500);
                faults.EnableFaultAlerts(false);
                await Task.Delay(500);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("ERROR! BLEService.OnServiceDiscovery/AssumeBondedDeviceFix disable Faults: " + ex.Message);
            }
        }
        private async Task GetModuleData()
        {
            IBoatProfile boat = DependencyService.Get<IProfileService>().Current;
            // All three conditions are needed to skip ID verification. When the module service is
            // null and the profile is incomplete, neither branch runs and the engine service is
            // not started here.
            if(boat != null && boat.IsSetupComplete && boat.ModuleData != null)
            {
                await StartEngineService();
            }
            else if (_moduleService != null)
            {
                await _moduleService.VerifyModuleIDData();
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Forces the marine application type.
        /// </summary>
        private async Task SetModuleApplicationType()
        {
            // The verify-complete message can arrive before StartModuleService has assigned the
            // field.
            if (_moduleService == null)
                _moduleService = DependencyService.Get<IModuleService>();

            SystemLog.Instance.Info("BLEService: Setting module application type to [Marine]");
            _moduleService.ExecuteModuleCommand(ModuleCommands.SetApplicationType, 0, null);
            await Task.Delay(100);
        }
        #endregion  Module Management Functions

        #region Engine Management Functions

        private async Task StartEngineService()
        {
            // Reached both from GetModuleData and from the verify-complete handler; each call
            // fetches the service and awaits Initialize.
            _engineService = DependencyService.Get<IEngineService>();
            await _engineService.Initialize();
        }

        #endregion  Engine Management Functions
    }
}
