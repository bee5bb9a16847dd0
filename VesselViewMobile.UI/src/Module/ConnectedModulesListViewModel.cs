/*
 * View model for a list of Bluetooth LE modules the app has connected to before. The constructor
 * loads the stored device records into _previousConnections and subscribes to MessagingCenter
 * messages for discoveries, BLE state changes and "ConnectionTap". Discovered devices are filtered
 * against that stored list and inserted into Modules in order of distance. StartScan rebuilds the
 * list, and a tapped module raises a popup that either disconnects it or connects it, routing to a
 * boat profile page when no profile exists for its address. The subscriptions stay active until
 * UnsubscribeFromMessages removes them.
 */
namespace VesselViewMobile.UI.Features.Module
{
    #region Using Statements
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Services;
    using VesselViewMobile.Core.Bluetooth;
    using VesselViewMobile.Core.Bluetooth.Models;
    using VesselViewMobile.UI.ViewModels;
    using GenericDataAccess;
    using GenericDataAccess.ConnectedModules;
    using VesselViewMobile.Core.Cloud;
    using VesselViewMobile.Core;
    using VesselViewMobile.Core.DeviceInfo;
    using VesselViewMobile.Core.Profile;
    using VesselViewMobile.Cloud.Models;
    using VesselViewMobile.UI.Features.Profile;
    using VesselViewMobile.Core.AppCenter;
    using VesselViewMobile.UI.Controls.Popups;
    using VesselViewMobile.Shared.Device;
    using VesselViewMobile.UI.Controls;
    using VesselViewMobile.Globalization.Resx;
    using IDeviceInfo = GenericDataAccess.ConnectedModules.IDeviceInfo;
    #endregion

    public class ConnectedModulesListViewModel : BaseViewModel
    {
        IBLEService _BLE;
        ICloudService _cloud;
        ObservableCollection<ConnectedModule> _modules;
        /// <summary>
        /// Snapshot loaded once in the constructor and not refreshed in this class; discoveries
        /// whose address is not in it are never shown.
        /// </summary>
        List<ConnectedModule> _previousConnections;
        string _accountName;
        bool _isScanning;
        bool _isRefreshing;
        ICommand _pullCommand;
        ICommand _addBoatCommand;

        public ObservableCollection<ConnectedModule> Modules
        {
            get { return _modules; }
            set
            {
                _modules = value;
                OnPropertyChanged("Modules");
            }
        }

        public string AccountName
        {

            get { return _accountName; }
            set
            {
                _accountName = value;
                OnPropertyChanged("AccountName");
            }
        }

        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                // Unlike the other setters, this one raises change notification only when the
                // value actually changes.
                if (_isScanning != value)
                {
                    _isScanning = value;
                    OnPropertyChanged("IsScanning");
                }
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public ICommand PullCommand
        {
            get { return _pullCommand; }
            set
            {
                _pullCommand = value;

                OnPropertyChanged("PullCommand");
            }
        }

        public ICommand AddBoatCommand
        {
            get { return _addBoatCommand; }
            set
            {
                _addBoatCommand = value;

                OnPropertyChanged("AddBoatCommand");
            }
        }

        public ConnectedModulesListViewModel()
        {
            _BLE = DependencyService.Get<IBLEService>();
            _cloud = DependencyService.Get<ICloudService>();
            _modules = new ObservableCollection<ConnectedModule>();
            AddBoatCommand = new Command(async () => await NavigateToScanForDevice());
            PullCommand = new Command(OnPullRefresh);
            AccountName = string.Empty;
            // Loaded before subscribing, so UpdateDeviceList never runs against a null list when a
            // discovery message arrives.
            _previousConnections = GetPreviouslyConnectedDevices();
            SubscribeToBLEMessages();
        }

        /// <summary>
        /// A null module is ignored. A connected module gets a disconnect confirmation, and any
        /// other module gets a connect confirmation; the real work runs only in the popup's Yes
        /// callback.
        /// </summary>
        public async Task ConnectionTapExecute(ConnectedModule module)
        {
            if (module == null)
            {
                return;
            }
            
            // If connected then ask user if they want to disconnect.
            if (module.IsConnected)
            {
                var modalMessage = String.Format(AppResources.DisconnectFromModuleDialog, module.ModuleName);
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Disconnect, modalMessage, AppResources.Yes, async () =>
                {
                    SystemLog.Instance.Info("ConnectedModulesListViewModel.ConnectionTapExecuted : User requested disconnect from connected modules screen.");

                    await _BLE.Disconnect(false);
                    // Stopping and then restarting the scan rebuilds Modules from scratch, since
                    // StartScan clears it, so the tapped entry no longer shows as connected.
                    StopScan();
                    await StartScan();
                        
                    MetricsManager.TrackEvent(eEventCategory.Navigation, "Module Disconnected", new Dictionary<string, string> { { "UserAlerted", "False" } });
                }, AppResources.No));

                return;
            }

            // If not connected then ask user if they want to connect to a specific module.
            var connectMessage = String.Format(AppResources.ConnectToModuleDialog, module.ModuleName);
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Connect, connectMessage, AppResources.Yes, async () =>
            {
                // If previously connected to another module then need to disconnect first.
                if (_BLE.IsModuleConnected)
                {
                    SystemLog.Instance.Info("ConnectedModulesListViewModel.ConnectionTapExecuted : User connecting to another module. Disconnecting from currently connected module.");
                    await _BLE.Disconnect();
                }

                DependencyService.Get<IProfileService>().SetOfflineProfile("");
                string address = module.Address;
                var deviceInfo = DependencyService.Get<IDataObjectFactory>().CreateDeviceInfo(module.ModuleName, module.Address, 0);

                // With no stored profile for this address, the app does not connect here; it shows
                // the boat profile page for the device instead.
                if (!DependencyService.Get<IProfileService>().HasExistingDeviceProfile(address))
                {
                    var setupPage = new BoatProfilePage(deviceInfo);
                    // Swaps the current top page for the new page without growing the stack. It
                    // inserts the new page just below the top page, then pops the top page. For
                    // example, with the stack [Home, List], the count is 2 and the index is 1;
                    // inserting before List gives [Home, Setup, List], and popping leaves [Home,
                    // Setup].
                    var numberOfPages = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                    Application.Current.MainPage.Navigation.InsertPageBefore(setupPage, Application.Current.MainPage.Navigation.NavigationStack[numberOfPages]);
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    // A profile already exists, so the app connects straight away and pops back to
                    // the previous page.
                    _BLE.ConnectToDevice(deviceInfo.Address);

                    MetricsManager.TrackEvent(eEventCategory.Navigation, "Scan Available Devices");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }

            }, AppResources.No));
        }

        /// <summary>
        /// With Bluetooth on, scanning stops and any current module is disconnected before this
        /// page is swapped for ScanForDevicePage. The swap uses the same insert-then-pop steps as
        /// the profile page. With Bluetooth off, Android's popup offers a button to open Bluetooth
        /// settings, iOS only shows OK, and other platforms get no popup.
        /// </summary>
        async Task NavigateToScanForDevice()
        {
            if (_BLE.IsBluetoothEnabled)
            {
                StopScan();
                await _BLE.Disconnect();
                var scan = new ScanForDevicePage();

                var numberOfPages = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                Application.Current.MainPage.Navigation.InsertPageBefore(scan, Application.Current.MainPage.Navigation.NavigationStack[numberOfPages]);
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            else
            {
                var bluetoothRequiredMessage = AppResources.BluetoothMustBeEnabled;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.BluetoothRequired, bluetoothRequiredMessage, AppResources.Settings, () =>
                        {
                            DependencyService.Get<ISystemSetting>().NavToBlueToothSettings();
                        }, AppResources.Cancel));
                        break;
                    case Device.iOS:
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.BluetoothRequired, bluetoothRequiredMessage, AppResources.OK));
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribe to BLE and button messages
        /// </summary>
        private void SubscribeToBLEMessages()
        {

            // Discovery reports always arrive with isConnected left false; only GetConnectedDevice
            // marks an entry as connected.
            MessagingCenter.Subscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI,
                (sender, arg) =>
                {
                    UpdateDeviceList(arg);
                });

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                UpdateScanStatus(arg);
            });

            // The tapped ConnectedModule itself is sent as the message sender.
            MessagingCenter.Subscribe<ConnectedModule>(this, "ConnectionTap", async (sender) =>
            {
                await ConnectionTapExecute(sender);
            });
        }

        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ConnectedModule>(this, "ConnectionTap");
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
        }

        /// <summary>
        /// Does nothing, and leaves Modules untouched, when the BLE service is missing or Bluetooth
        /// is off. The currently connected device is re-added first so it is listed even though
        /// scanning may not report it.
        /// </summary>
        public async Task StartScan()
        {
            if (_BLE != null && _BLE.IsBluetoothEnabled)
            {
                Modules.Clear();
                GetConnectedDevice();
                await _BLE.StartScanning();
            }
        }

        public void StopScan()
        {
            if (_BLE != null && _BLE.IsBluetoothEnabled)
            {
                _BLE.StopScanning();
            }
        }

        /// <summary>
        /// Gets the currently connected device and adds to the devices list UI.
        /// </summary>
        private void GetConnectedDevice()
        {
            // A null result means no module is connected, and nothing is added.
            var connectedDeviceInfo = _BLE.GetConnectedDeviceInfo();
            if (connectedDeviceInfo != null)
            {
                UpdateDeviceList(connectedDeviceInfo, true);
            }
        }

        private List<ConnectedModule> GetPreviouslyConnectedDevices()
        {
            return DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IDeviceInfo>().Select(di => new ConnectedModule(di)).ToList();
        }

        /// <summary>
        /// Keeps Modules in ascending Distance order by inserting the device before the first entry
        /// that is farther away, or appending it otherwise. For example, with distances [2, 5, 9],
        /// a device at 6 is inserted at index 2, giving [2, 5, 6, 9]. A device with an equal
        /// distance goes after the existing entries. Nothing checks whether the address is already
        /// listed, so each report adds a new entry.
        /// </summary>
        private void UpdateDeviceList(IDeviceInfo device, bool isConnected = false)
        {
            //Only display devices which were previously connected to
            if (_previousConnections.Exists(m => m.Address == device.Address))
            {
                if (Modules.Count > 0)
                {
                    bool addedOrUpdated = false;

                    foreach (var connectedModule in Modules)
                    {
                        if (device.Distance < connectedModule.Distance)
                        {
                            // Breaking right after Insert is required, because continuing to
                            // enumerate an ObservableCollection after it has been modified would
                            // throw.
                            int index = Modules.IndexOf(connectedModule);
                            Modules.Insert(index, new ConnectedModule(device, isConnected));
                            addedOrUpdated = true;
                            break;
                        }
                    }

                    if (!addedOrUpdated)
                    {
                        Modules.Add(new ConnectedModule(device, isConnected));
                    }
                }
                else
                {
                    Modules.Add(new ConnectedModule(device, isConnected));
                }
            }
        }

        private void UpdateScanStatus(string bleStatus)
        {
            // Any other status string leaves IsScanning unchanged.
            if (bleStatus == "INACTIVE" || bleStatus == "TIMEOUT") IsScanning = false;
            if (bleStatus == "SCANNING") IsScanning = true;
        }

        /// <summary>
        /// StartScan is not awaited, so IsRefreshing is cleared once StartScan yields at its first
        /// await, not when scanning finishes.
        /// </summary>
        private void OnPullRefresh()
        {
            if (IsScanning)
            {
                StopScan();
            }

            StartScan();
            IsRefreshing = false;
        }
    }
}
