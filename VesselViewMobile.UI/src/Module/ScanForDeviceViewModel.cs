/*
 * Keeps the list of Bluetooth devices found by a scan and acts when the user picks one. From
 * construction until UnsubscribeFromMessages, MessagingCenter messages add discovered devices in
 * order of distance and toggle IsScanning. Picking a device connects and goes back when a profile
 * exists for its address; otherwise the user chooses or creates a boat profile. StartScan and
 * StopScan do nothing unless the Bluetooth service is present and enabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.UI.ViewModels;

using Xamarin.Forms;
using VesselViewMobile.Core.Cloud;
using GenericDataAccess;
using GenericDataAccess.Profile;
using GenericDataAccess.ConnectedModules;

namespace VesselViewMobile.UI.Features.Module
{
    public class ScanForDeviceViewModel : BaseViewModel
    {
        private IBLEService _BLE;
        private bool _connected = false;

        private ObservableCollection<IDeviceInfo> _devices;
        private IDeviceInfo _selectedItem;
        private bool _isScanning;
        private bool _isRefreshing;

        public event DeviceSelectedEvent OnDeviceSelected;

        public ObservableCollection<IDeviceInfo> Devices
        {
            set
            {
                _devices = value;
                OnPropertyChanged("Devices");
            }
            get { return _devices; }
        }

        /// <summary>
        /// Setting a non-null item raises OnDeviceSelected and then clears it, so the stored
        /// selection is null again once the handlers return; setting null only stores it.
        /// </summary>
        public IDeviceInfo SelectedItem
        {
            set
            {
                _selectedItem = value;
                if (_selectedItem != null)
                {
                    OnDeviceSelected?.Invoke(this, null);
                    SelectedItem = null;
                }

            }
            get { return _selectedItem; }
        }

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                // Notifies only on a real change, so repeated identical state messages raise no
                // events.
                if (_isScanning != value)
                {
                    _isScanning = value;
                    OnPropertyChanged("IsScanning");
                }
            }
        }

        public bool IsRefreshing
        {
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
            get { return _isRefreshing; }
        }

        public ICommand PullCommand
        {
            get
            {
                return _pullCommand;
            }
            set
            {
                _pullCommand = value;
                OnPropertyChanged("PullCommand");
            }
        }
        #pragma warning disable 414
        int _connectTimeout = 10;
        #pragma warning restore 414

        ICommand _pullCommand;

        public ScanForDeviceViewModel()
        {
            _BLE = Xamarin.Forms.DependencyService.Get<IBLEService>();
            _devices = new ObservableCollection<IDeviceInfo>();
            PullCommand = new Command(OnPullRefresh);
            OnDeviceSelected += OnSelectedItem;
            // Subscriptions last until UnsubscribeFromMessages, so the owner must call that to
            // stop list and status updates.
            SubscribeToBLEMessages();
        }

        private void SubscribeToBLEMessages()
        {
            MessagingCenter.Subscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, (sender, arg) =>
            {
                UpdateDeviceList(arg);
            });
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                UpdateScanStatus(arg);
            });
        }

        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
        }

        public async Task StartScan()
        {
            if (_BLE != null && _BLE.IsBluetoothEnabled)
            {
                // Clearing before the scan starts means the list holds only devices reported by
                // this scan.
                Devices.Clear();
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
        /// Runs synchronously up to its first await, so it reads _selectedItem before the
        /// SelectedItem setter clears it; an await placed before that read would see null.
        /// </summary>
        private async void OnSelectedItem(object source, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IProfileService>().SetOfflineProfile("");
            var DeviceId = _selectedItem.Address;

            //Check if this module has a profile for it
            var isProfileExisting = Xamarin.Forms.DependencyService.Get<IProfileService>().HasExistingDeviceProfile(DeviceId);

            if (!isProfileExisting)
            {
                // True when any stored profile belongs to the user signed into the cloud service;
                // such users get a popup to choose among profiles, others go straight to creating
                // one.
                var usersHaveBoatProfile = Xamarin.Forms.DependencyService.Get<IProfileService>().GetProfiles().Any(p => p.UserId.Equals(Xamarin.Forms.DependencyService.Get<ICloudService>().UserId));
                if (usersHaveBoatProfile)
                {
                    await PopupNavigation.Instance.PushAsync(new ProfileChoiceModalPage(_selectedItem), true);
                }
                else
                {
                    var boatProfilePage = new BoatProfilePage(_selectedItem);
                    // Replaces the top page with the profile page: with stack [A, Scan], inserting
                    // before Scan gives [A, BoatProfile, Scan], and popping leaves [A,
                    // BoatProfile].
                    var index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                    Application.Current.MainPage.Navigation.InsertPageBefore(boatProfilePage, Application.Current.MainPage.Navigation.NavigationStack[index]);
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            else
            {
                _BLE.ConnectToDevice(_selectedItem.Address);
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        private void UpdateDeviceList(IDeviceInfo device)
        {
            // Devices without a name get the boat name of the most recently modified profile for
            // their address; failing that, a name starting with "VVM_" shows a fixed product name
            // and any other keeps its advertised name.
            if (string.IsNullOrEmpty(device.ProfileBoatName))
            {
                var lastUsed = Xamarin.Forms.DependencyService.Get<IRepositoryHelper>().GetProfilesForModuleId(device.Address).OrderByDescending(x => x.LastModifiedDate).FirstOrDefault();
                device.ProfileBoatName = lastUsed != null ? lastUsed.BoatName : device.Name.StartsWith("VVM_") ? "VesselView Mobile" : device.Name;
            }

            // Keeps the list sorted by ascending Distance: the device goes before the first entry
            // farther away, so with distances 1, 3 a device at 2 lands at index 1, and a tie goes
            // after the equal entry.
            if (Devices.Count > 0)
            {
                bool flag = false;
                foreach (var d in Devices)
                {
                    if (device.Distance < d.Distance)
                    {
                        var index = Devices.IndexOf(d);
                        Devices.Insert(index, device);
                        flag = true;
                        // Breaking right after Insert is required, since continuing to enumerate a
                        // collection that was just changed would throw.
                        break;
                    }
                }
                if (!flag)
                {
                    Devices.Add(device);
                }
            }
            else
            {
                Devices.Add(device);
            }
        }

        private void UpdateScanStatus(string bleStatus)
        {
            // Only these three states change IsScanning; any other status string leaves it as it
            // is.
            if (bleStatus == "INACTIVE" || bleStatus == "TIMEOUT")
                IsScanning = false;
            if (bleStatus == "SCANNING")
                IsScanning = true;
        }

        private void OnPullRefresh()
        {
            if (IsScanning)
                StopScan();
            // StartScan is not awaited, so IsRefreshing turns false right away and the pull
            // spinner hides while the scan goes on, with new devices arriving through messages.
            StartScan();
            IsRefreshing = false;
        }

        public delegate void DeviceSelectedEvent(object source, EventArgs e);
    }
}
