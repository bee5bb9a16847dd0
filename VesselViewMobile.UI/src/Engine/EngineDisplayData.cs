/*
 * Holds the live display state for one engine tile: sensor readings as preformatted strings, the
 * active, fault and maintenance flags, coloured bar images chosen by engine count, and tap
 * commands that open the maintenance or active-fault pages. Readings start as "-" and go back to
 * "-" whenever the engine is marked inactive, which also asks IFaultService to clear that engine's
 * active faults. RequiresMaintenance reads false while a fault is active, so the two indicators
 * never show together. Both tap handlers check the same flags and bracket their navigation with
 * AcquireTapLock and ReleaseTapLock.
 */
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.UI.Features.Maintenance;
using VesselViewMobile.UI.Features.Faults;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineDisplayData : BaseViewModel
    {
        /// <summary>
        /// The last maintenance page opened; it is kept so it can be disposed of before a
        /// replacement is built.
        /// </summary>
        private MaintenanceView _maintenanceView;
        /// <summary>
        /// Identifies the engine to the fault service, the maintenance model, the profile lookup
        /// and the fault list page.
        /// </summary>
        public int EngineId { get; set; }
        private bool _isActive;
        /// <summary>
        /// Changing the value to false also runs Disconnect. Disconnect sets IsActive to false
        /// again, but the value no longer differs, so the setter does not recurse further. Setting
        /// true only notifies.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                    if (value == false) Disconnect();
                }
            }
        }

        private bool _hasActiveFault;
        /// <summary>
        /// RequiresMaintenance is notified too, because its getter depends on this flag.
        /// </summary>
        public bool HasActiveFault
        {
            get { return _hasActiveFault; }
            set
            {
                if (_hasActiveFault != value)
                {
                    _hasActiveFault = value;
                    OnPropertyChanged("RequiresMaintenance");
                    OnPropertyChanged("HasActiveFault");
                }
            }
        }

        private bool _requiresMaintenance;
        /// <summary>
        /// The getter combines both flags: a stored true with an active fault reads as false. The
        /// setter compares the stored field, so it notifies only when that raw value changes.
        /// </summary>
        public bool RequiresMaintenance 
        {
            get { return _requiresMaintenance && !HasActiveFault; }
            set
            {
                if (_requiresMaintenance != value)
                {
                    _requiresMaintenance = value;
                    OnPropertyChanged("RequiresMaintenance");
                }
            }
        }

        /// <summary>
        /// _isActive is never assigned here, so it stays false without running Disconnect; the
        /// placeholders are set directly instead.
        /// </summary>
        public EngineDisplayData(int engineId)
        {
            EngineId = engineId;
            HasActiveFault = false;
            RequiresMaintenance = false;

            RPM = "-";
            Temp = "-";
            Voltage = "-";
            FuelFlow = "-";
            OilPressure = "-";
            OilTemp = "-";
            BlockPressure = "-";
            SeawaterTemp = "-";
            EngineHours = "-";
            TapMaintenanceCommand = new Command(TapMaintenanceExecuted);  
            TapFaultsCommand = new Command(TapFaultsExecuted);  
            // Starts with the single-engine bar images until a caller supplies the real engine
            // count.
            SetImageWidth(1);
        }

        /// <summary>
        /// Resets the flags and readings, then clears this engine's faults. When an active engine
        /// is switched off through this method, the IsActive setter runs a nested Disconnect that
        /// does the full reset first. The outer pass then changes nothing visible but calls the
        /// fault service a second time.
        /// </summary>
        public void Disconnect()
        {
            IsActive = false;
            HasActiveFault = false;
            RequiresMaintenance = false;
           
            RPM = "-";
            Temp = "-";
            Voltage  = "-";
            FuelFlow = "-";
            OilPressure = "-";
            OilTemp = "-";
            BlockPressure = "-";
            SeawaterTemp = "-";
            EngineHours = "-";

            // Any exception from the fault service is caught and discarded, so it does not reach
            // the code that switched the engine off.
            try
            {
                ClearActiveFaultsByEngine();
            }
            catch (Exception ex)
            {
                var errMessage = ex.Message;
            }
        }
        private void ClearActiveFaultsByEngine()
        {
            DependencyService.Get<IFaultService>().ClearActiveFaultsByEngine(EngineId);
        }
        /// <summary>
        /// async void because it runs as a Command callback; exceptions inside the try are logged
        /// rather than rethrown.
        /// </summary>
        private async void TapMaintenanceExecuted()
        {
            // && short-circuits, so the tap lock is taken only when maintenance is shown, which
            // already implies no active fault.
            if (RequiresMaintenance && this.AcquireTapLock())
            {
                try
                {
                    // Any earlier maintenance page is disposed of before a new one replaces it.
                    if (_maintenanceView != null)
                    {
                        _maintenanceView.Dispose();
                    }
                    _maintenanceView = new MaintenanceView();

                    // An active engine gets a model built from its id alone. Otherwise the stored
                    // runtime from the profile is passed in; missing engine info would throw here
                    // and be logged by the catch below.
                    if (IsActive == true)
                    {
                        _maintenanceView.BindingContext = new MaintenanceViewModel(EngineId);
                    }
                    else
                    {
                        double currentRunhours = DependencyService.Get<IProfileService>().Current.GetEngineInfo(EngineId).Runtime;
                        _maintenanceView.BindingContext = new MaintenanceViewModel(EngineId, currentRunhours);
                    }
                    // On Android, a loading page is pushed modally and there is a 500 ms wait
                    // before the maintenance page is pushed; that modal page is not popped here.
                    if (Device.RuntimePlatform == "Android")
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new LoadingImagePage());
                        await System.Threading.Tasks.Task.Delay(500);
                    }
                    await Application.Current.MainPage.Navigation.PushAsync(_maintenanceView);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("Error entering Maintenance screen. Message: " + ex.Message);
                }
                // The lock is released after the try/catch, so it is also released when navigation
                // fails.
                this.ReleaseTapLock();
            }
        }
        private async void TapFaultsExecuted()
        {
            // Opens the active-fault list only while a fault is active; the lock is taken under
            // the same short-circuit as the maintenance tap.
            if (HasActiveFault && this.AcquireTapLock())
            {
                try
                {
                    var activeFaultsListPage = new ActiveFaultsListPage(EngineId);
                    await Application.Current.MainPage.Navigation.PushAsync(activeFaultsListPage);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("Error entering Active Fault screen. Message: " + ex.Message);
                }
                this.ReleaseTapLock();
            }
        }

        #region public attributes

        private string _rpm;
        private string _temp;
        private string _voltage;
        private string _fuelFlow;
        private string _oilPressure;
        private string _oilTemp;
        private string _blockPressure;
        private string _seawaterTemp;
        private string _engineHours;
        private ImageSource _faultBarImage;
        private ImageSource _okBarImage;
        private ImageSource _offBarImage;

        // ---- Tap Maintenance
        public ICommand _tapMaintenanceCommand;

        // ---- Tap Faults
        private ICommand _tapFaultsCommand;

        /// <summary>
        /// The reading setters notify only when the string changes; callers supply
        /// already-formatted text.
        /// </summary>
        public string RPM
        {
            get { return _rpm; }
            set
            {
                if (_rpm != value)
                {
                    _rpm = value;
                    OnPropertyChanged("RPM");
                }
            }
        }

        public string Temp
        {
            get { return _temp; }
            set
            {
                if (_temp != value)
                {
                    _temp = value; 
                    OnPropertyChanged("Temp");
                }
            }
        }
        public string Voltage
        {
            get { return _voltage; }
            set
            {
                if (_voltage != value)
                {
                    _voltage = value;
                    OnPropertyChanged("Voltage");
                }
            }
        }
        public string FuelFlow
        {
            get { return _fuelFlow; }
            set
            {
                if (value != _fuelFlow)
                {
                    _fuelFlow = value;
                    OnPropertyChanged("FuelFlow");
                }
            }
        }
        public string OilPressure
        {
            get { return _oilPressure; }
            set
            {
                if (value != _oilPressure)
                {
                    _oilPressure = value;
                    OnPropertyChanged("OilPressure");
                }
            }
        }
        public string OilTemp
        {
            get { return _oilTemp; }
            set
            {
                if (value != _oilTemp)
                {
                    _oilTemp = value;
                    OnPropertyChanged("OilTemp");
                }
            }
        }
        public string BlockPressure
        {
            get { return _blockPressure; }
            set
            {
                if (value != _blockPressure)
                {
                    _blockPressure = value;
                    OnPropertyChanged("BlockPressure");
                }
            }
        }
        public string SeawaterTemp
        {
            get { return _seawaterTemp; }
            set
            {
                if (value != _seawaterTemp)
                {
                    _seawaterTemp = value;
                    OnPropertyChanged("SeawaterTemp");
                }
            }
        }
        public string EngineHours
        {
            get { return _engineHours; }
            set
            {
                if (value != _engineHours)
                {
                    _engineHours = value;
                    OnPropertyChanged("EngineHours");
                }
            }
        }

        /// <summary>
        /// ImageSource is compared by reference, and SetImageWidth always creates new instances, so
        /// each call notifies.
        /// </summary>
        public ImageSource FaultBarImage
        {
            get { return _faultBarImage; }
            set
            {
                if (value != _faultBarImage)
                {
                    _faultBarImage = value;
                    OnPropertyChanged("FaultBarImage");
                }
            }
        }
        /// <summary>
        /// The Ok and Off image setters notify on every assignment.
        /// </summary>
        public ImageSource OkBarImage
        {
            get { return _okBarImage; }
            set
            {
                _okBarImage = value;
                OnPropertyChanged("OkBarImage");
            }
        }
        public ImageSource OffBarImage
        {
            get { return _offBarImage; }
            set
            {
                _offBarImage = value;
                OnPropertyChanged("OffBarImage");
            }
        }

        public ICommand TapMaintenanceCommand
        {
            get { return _tapMaintenanceCommand; }
            set
            {
                _tapMaintenanceCommand = value;
                OnPropertyChanged("TapMaintenanceCommand");
            }
        }
        public ICommand TapFaultsCommand
        {
            get { return _tapFaultsCommand; }
            set
            {
                _tapFaultsCommand = value;
                OnPropertyChanged("TapFaultsCommand");
            }
        }
        #endregion public attributes

        /// <summary>
        /// Selects the bar image files named for an engine count of 1 to 4; for example, 3 gives
        /// the bar_3Engine red, grey and green files. Any other count falls to default and leaves
        /// the current images unchanged.
        /// </summary>
        public void SetImageWidth(int engCount)
        {
            switch (engCount)
            {
                default:
                    break;
                case 1:
                    this.FaultBarImage = new FileImageSource { File = "bar_1EngineRed.png" };
                    this.OffBarImage = new FileImageSource { File = "bar_1EngineGrey.png"};
                    this.OkBarImage = new FileImageSource { File = "bar_1EngineGreen.png" };
                    break;

                case 2:
                    this.FaultBarImage = new FileImageSource { File = "bar_2EngineRed.png" };
                    this.OffBarImage = new FileImageSource { File = "bar_2EngineGrey.png"};
                    this.OkBarImage = new FileImageSource { File = "bar_2EngineGreen.png" };
                    break;

                case 3:
                    this.FaultBarImage = new FileImageSource { File = "bar_3EngineRed.png" };
                    this.OffBarImage = new FileImageSource { File = "bar_3EngineGrey.png" };
                    this.OkBarImage = new FileImageSource { File = "bar_3EngineGreen.png" };
                    break;

                case 4:
                    this.FaultBarImage = new FileImageSource { File = "bar_4EngineRed.png"};
                    this.OffBarImage = new FileImageSource { File = "bar_4EngineGrey.png" };
                    this.OkBarImage = new FileImageSource { File = "bar_4EngineGreen.png" };
                    break;
            }
        }
    }
}
