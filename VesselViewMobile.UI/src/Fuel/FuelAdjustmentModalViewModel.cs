/*
 * Backs the fuel adjustment popup. On appearing it loads the fuel amount in liters, either from
 * the current boat profile when shown offline or from the engine service's latest data, and keeps
 * it as the starting value. The save command parses the entered addition, converts it from display
 * units to liters and checks it against tank capacity. It then records a fuel moment and either
 * writes the new total to the engine when the module is connected or stores it on the profile as
 * offline fuel. A tap lock wraps the save, and each outcome pops the top popup or pushes an alert.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess.Moments;
using System.Collections.Generic;
using VesselViewMobile.Cloud.Models;
using GenericDataAccess;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.UI.Controls.Common;
using System.Linq;
using GenericDataAccess.Profile;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelAdjustmentModalViewModel : BaseViewModel
    {
        const double GALLONS_TO_LITERS = 3.78541178;
        const double UKGALLONS_TO_LITERS = 4.54609;

        public ContentView ContentView { get; set; }

        /// <summary>
        /// The current boat profile, fetched again each time Page_Appearing runs; the save reads
        /// its capacity and fuel values.
        /// </summary>
        private IBoatProfile _profile;

        /// <summary>
        /// Unrounded liters captured on appearing; the saved moment uses it as the start and
        /// records the change from it.
        /// </summary>
        double _startingValue = 0;
        bool _isMetric = false;
        /// <summary>
        /// Set by Page_Appearing; when true, the save adds to the profile's stored fuel instead of
        /// to Liters.
        /// </summary>
        bool _offlineView = false;
        private double _gallons;
        /// <summary>
        /// Fuel amount in the display unit returned by FuelUnitConverters, at one decimal, for
        /// showing.
        /// </summary>
        public double Gallons
        {
            get
            {
                return _gallons;
            }
            set
            {
                _gallons = value;
                OnPropertyChanged("Gallons");
            }
        }
        private double _liters;
        /// <summary>
        /// Fuel amount in liters; the online save adds the converted entry to this value.
        /// </summary>
        public double Liters
        {
            get
            {
                return _liters;
            }
            set
            {
                _liters = value;
                OnPropertyChanged("Liters");
            }
        }
        private string _fuelAdd;
        public string FuelAdd
        {
            get
            {
                return _fuelAdd;
            }
            set
            {
                _fuelAdd = value;
                OnPropertyChanged("FuelAdd");
            }

        }

        private string _fuelUnitText;
        public string FuelUnitText
        {
            get
            {
                return _fuelUnitText;
            }
            set
            {
                // Raises a change notification only when the text actually differs.
                if (value != _fuelUnitText)
                {
                    _fuelUnitText = value;
                    OnPropertyChanged("FuelUnitText");
                }
            }
        }
        private ICommand _saveFuelAdjustCommand;
        public ICommand SaveFuelAdjustCommand
        {
            get
            {
                return _saveFuelAdjustCommand;
            }
            set
            {
                _saveFuelAdjustCommand = value;
                OnPropertyChanged("SaveFuelAdjustCommand");
            }
        }
        private ICommand _closeModal;
        public ICommand CloseModal
        {
            get
            {
                return _closeModal;
            }
            set
            {
                _closeModal = value;
                OnPropertyChanged("CloseModal");
            }
        }

        public FuelAdjustmentModalViewModel(ContentView view)
        {
            ContentView = view;
            SaveFuelAdjustCommand = new Command(OnSaveFuelAdjustCommandExecute);
            // Pops only the topmost popup, and does nothing when no popup is open.
            CloseModal = new Command(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
            });
            var settings = DependencyService.Get<IUserSettings>();
            _isMetric = settings.IsMetric;
            // FuelUnitText is assigned only here, so a change to the unit setting shows only in a
            // newly built view model.
            FuelUnitText = FuelUnitConverters.GetFuelUOM();
        }
        /// <summary>
        /// Marks the profile, if any, with the fuel-added flag and broadcasts the adjustment; the
        /// payload is "Reset" when reSet is true, otherwise the passed amount as text. The save
        /// passes the new total in liters.
        /// </summary>
        private void SetOfflineFuel(double gallons, bool fuelAdded = true, bool reSet = false)
        {
            _profile?.SetOfflineFuelAdded(fuelAdded);
            MessagingCenter.Send<FuelAdjustmentModalViewModel, string>(this, BLEConstants.ENGINE_DATA_OFFLINE_FUEL_ADJUSTED, reSet ? "Reset" :  gallons.ToString());
        }

        private void GetLastConnectedProfile()
        {
            _profile = DependencyService.Get<IProfileService>().Current;
        }

        /// <summary>
        /// Must run before a save, since it sets the mode, the profile and the starting value.
        /// Offline with a profile reads the profile's fuel; offline without a profile falls through
        /// to engine data.
        /// </summary>
        public void Page_Appearing(bool offlineView = false)
        {
            _offlineView = offlineView;
            GetLastConnectedProfile();
            if (_profile != null && offlineView)
            {
                Gallons = FuelUnitConverters.ConvertLitersToDisplayDouble(_profile.FuelRemaining, 1);
                Liters = _profile.FuelRemaining;
                _startingValue = _profile.FuelRemaining;
                return;
            }

            GetCurrentEngineData();
        }
        /// <summary>
        /// Null data leaves the previous values, and only the first entry is read. Liters is
        /// rounded to one decimal while _startingValue keeps the raw reading; e.g. 80.37 gives
        /// Liters 80.4 and a start of 80.37.
        /// </summary>
        private void OnNewFuelData(List<EngineData> newdata)
        {
            if (newdata == null)
            {
                return;
            }

            var data = newdata[0];
            Gallons = FuelUnitConverters.ConvertLitersToDisplayDouble(data.FuelRemaining, 1);
            Liters = Math.Round(data.FuelRemaining, 1);
            _startingValue = data.FuelRemaining;
        }
        private void GetCurrentEngineData()
        {
            var newdata = DependencyService.Get<IEngineService>().GetCurrentEngineData();
            OnNewFuelData(newdata);
        }
        private async void OnSaveFuelAdjustCommandExecute()
        {
            // When the lock isn't acquired the tap is ignored; each return inside the try releases
            // the lock itself.
            if (!this.AcquireTapLock())
                return;
            try
            {
                double newvalue;
                double fuelAddition = 0;
                if (FuelAdd != null)
                    fuelAddition = Convert.ToDouble(FuelAdd);

                // An empty or zero entry closes the popup without saving anything.
                if (fuelAddition == 0)
                {
                    if (PopupNavigation.Instance.PopupStack.Any())
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }

                    this.ReleaseTapLock();
                    return;
                }

                // Converted to liters because the profile, engine and moment values below are in
                // liters.
                var convertedLiters = FuelUnitConverters.ConvertDisplayDoubleToLiters(fuelAddition);
                // Offline adds to the profile's stored amount; online adds to Liters, the rounded
                // engine reading.
                if (_offlineView)
                {
                    newvalue = _profile.FuelRemaining + convertedLiters;
                }
                else
                {
                    newvalue = Liters + convertedLiters;
                }
                //user cannot set fuel amounts to exceed tank capacity
                if (newvalue > _profile.FuelTankCapacity && _profile.FuelTankCapacity != 0)
                {
                    // Reached only when the capacity is nonzero and exceeded; e.g. 100 L plus 50 L
                    // gives 150 against a 120 L tank, while a capacity of 0 skips the check. The
                    // capacity is shown in display units, and nothing is saved.
                    var alert = new ModalAlertPage(AppResources.Fuel, AppResources.FuelCannotExceedTankCapacity + "\n\n" +
                        AppResources.TankCapacity + ": " + FuelUnitConverters.ConvertLitersToDisplayDouble(_profile.FuelTankCapacity, 1).ToString() + " "
                        + FuelUnitText + "\n", AppResources.OK);

                    await PopupNavigation.Instance.PushAsync(alert, true);
                    this.ReleaseTapLock();
                    return;
                }

                var position = DependencyService.Get<ILocationService>().GetCurrentPosition();
                // The moment stores the starting value and the change newvalue - _startingValue,
                // both stamped with the current UTC time; e.g. a start of 80 L and a new value of
                // 100 L record +20 L.
                var fuelRemainingMoment = DependencyService.Get<IDataObjectFactory>().CreateFuelMoment(DateTime.UtcNow, "", position.Latitude, position.Longitude,
                    DependencyService.Get<IProfileService>().Current.Id, _startingValue, newvalue - _startingValue,
                    DependencyService.Get<ICloudService>().UserId, DateTime.UtcNow.Ticks);
                fuelRemainingMoment.Save();

                // Links the moment to the current profile's cloud id after it has been saved
                // locally.
                fuelRemainingMoment.SetCloudBoatProfileId(DependencyService.Get<IProfileService>().Current.CloudId);

                //send message to DashIndicatorViews to Refresh Readings
                MessagingCenter.Send<FuelAdjustmentModalViewModel, IMoment>(this, "new moment", fuelRemainingMoment);

                // When connected, the engine receives the new total; otherwise the profile keeps
                // it as offline fuel.
                bool isConnected = DependencyService.Get<IBLEService>().IsModuleConnected;

                if (isConnected)
                {
                    //FUEL VALUE MUST BE IN LITERS
                    DependencyService.Get<IEngineService>().WriteToFuelOnBoard((decimal)(newvalue));
                    MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>()
                        { { "Action", "Fuel Saved" } });

                }
                else
                {
                    // Errors here are only logged; the save then goes on to the sync and closes
                    // the popup as if it had succeeded.
                    try
                    {
                        // The difference from fuel on board; e.g. 100 on board and a new value of
                        // 130 give 30. A result of zero sets the offline fuel-added flag to false.
                        var offlineFuelSaved = newvalue - _profile.FuelOnboard;
                        _profile?.SetFuelRemaining(newvalue);
                        _profile.SetOfflineFuel(offlineFuelSaved);
                        SetOfflineFuel(newvalue, offlineFuelSaved != 0, false);
                        MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string>() 
                        { { "Action", "Offline Fuel Updated" } });
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Error("FuelAdjustmentViewModel.OfflineSetFuel: errorMSG:" + ex.Message);
                    }
                }

                // Runs only for signed-in users and is awaited, so an exception from the sync
                // reaches the outer catch after the moment and the fuel value have already been
                // stored.
                if (DependencyService.Get<ICloudService>().IsUserAuthenticated)
                {
                    await DependencyService.Get<ISyncService>().SyncBoatProfiles(false, true);
                }
            }
            catch (Exception ex)
            {
                // A failed save says so and leaves the popup open.
                SystemLog.Instance.Error("FuelAdjustmentViewModel.OnSaveFuelAdjustCommandExecute: errorMSG:" + ex.Message);
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Fuel, AppResources.AnErrorOccurred, AppResources.OK), true);
                this.ReleaseTapLock();
                return;
            }
            // Reached after a save.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            this.ReleaseTapLock();
        }
    }
}
