/*
 * Builds a read-only engine detail page for up to four engines by filling numbered bound
 * properties once, in the constructor, from the current boat profile and the live engine data
 * list. When no Bluetooth module is connected, the profile service is first switched to an offline
 * profile, and only then is its current profile read. Engine 1 is always shown, and engines 2 to 4
 * are revealed according to the profile's engine count, with the position labels rewritten as more
 * engines appear. The view is created last with this object as its binding context and handed to
 * the carousel through View.
 */
using System.Globalization;
using System.Collections.Generic;

using Xamarin.Forms;

using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.ViewModels;

using GenericDataAccess.Profile;

namespace VesselViewMobile.UI.Features.Engine

{
    public class EngineDetailViewModel: BaseViewModel, Controls.Carousel.ICarouselViewModel
	{
		#region private fields
        /// <summary>
        /// Number format taken from the device culture through ILocalize, so engine hours use the
        /// user's decimal separator; for example, 12.5 hours shows as "12,5" under a comma-decimal
        /// culture.
        /// </summary>
        NumberFormatInfo _nfi;
        /// <summary>
        /// Holds the view built at the end of the constructor; it stays null until then.
        /// </summary>
        ContentView _current = null;
        /// <summary>
        /// The visibility flags start false, so any engine slot the constructor does not reach
        /// stays hidden.
        /// </summary>
        private bool _isVisible1 = false;
        private bool _isVisible2 = false;
        private bool _isVisible3 = false;
        private bool _isVisible4 = false;
        private string _serialNumber1;
        private string _serialNumber2;
        private string _serialNumber3;
        private string _serialNumber4;
        private string _softwareID1;
        private string _softwareID2;
        private string _softwareID3;
        private string _softwareID4;
        private string _calibrationID1;
        private string _calibrationID2;
        private string _calibrationID3;
        private string _calibrationID4;
        private string _engineHours1;
        private string _engineHours2;
        private string _engineHours3;
        private string _engineHours4;
        private string _engineLabel1;
        private string _engineLabel2;
        private string _engineLabel3;
        private string _engineLabel4;
        private string _moduleID;

        #endregion private fields
        #region public properties

        /// <summary>
        /// Plain auto property with no change notification; the constructor sets it to false.
        /// </summary>
        public bool IsScrollLocked { get; set; }
        /// <summary>
        /// Unlike the numbered properties, the setter raises no change notification.
        /// </summary>
        public ContentView View
        {
            get { return _current; }
            set { _current = value; }
        }

        /// <summary>
        /// The IsVisible setters notify on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsVisible1
        {
            get { return _isVisible1; }
            set 
            { 
                _isVisible1 = value; 
                OnPropertyChanged("IsVisible1");
            }
        }

        public bool IsVisible2
        {
            get { return _isVisible2; }
            set
            {
                _isVisible2 = value;
                OnPropertyChanged("IsVisible2");
            }
        }

        public bool IsVisible3
        {
            get { return _isVisible3; }
            set
            {
                _isVisible3 = value;
                OnPropertyChanged("IsVisible3");
            }
        }

        public bool IsVisible4
        {
            get { return _isVisible4; }
            set
            {
                _isVisible4 = value;
                OnPropertyChanged("IsVisible4");
            }
        }

        #endregion public properties

        /// <summary>
        /// All loading happens here, and nothing refreshes the values afterwards. Order matters:
        /// the offline profile must be applied before profileSvc.Current is read, or the page would
        /// show the previous profile.
        /// </summary>
        public EngineDetailViewModel()
		{
          

            IsScrollLocked = false;

            IProfileService profileSvc = DependencyService.Get<IProfileService>();
            if (!DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                profileSvc.SetOfflineProfile("");  //defaults boat info
            }
            IBoatProfile profile = profileSvc.Current;

            // The culture is read once, so a later change of device culture is not reflected in
            // this instance.
            _nfi = NumberFormatInfo.GetInstance(DependencyService.Get<Globalization.ILocalize>().GetCurrentCultureInfo());

            //get engine hours
            List<EngineData> engList = DependencyService.Get<IEngineService>().GetCurrentEngineData();
            
            // Engine 1 is filled regardless of NumberOfEngines. The ?. and ?? pairs turn missing
            // engine info into empty strings instead of null.
            IsVisible1 = true;
            SerialNumber1 = profile.GetEngineInfo(1)?.SerialNumber??"";
            SoftwareID1 = profile.GetEngineInfo(1)?.SoftwareId ?? "";
            CalibrationID1 = profile.GetEngineInfo(1)?.CalibrationId??"";
            // "0.#" keeps at most one decimal and drops a trailing zero: 123.46 becomes "123.5"
            // and 7.0 becomes "7".
            EngineHours1 = engList[0].EngineRunTime.ToString("0.#", _nfi);
            // A single engine gets no position label.
            EngineLabel1 = string.Empty;

            // The blocks are cumulative: a count of 3 enters both this block and the next. With
            // two engines the labels are S: and P:.
            if (profile.NumberOfEngines >= 2)
            {
                IsVisible2 = true;
                SerialNumber2 = profile.GetEngineInfo(2)?.SerialNumber ?? "";
                SoftwareID2 = profile.GetEngineInfo(2)?.SoftwareId ?? "";
                CalibrationID2 = profile.GetEngineInfo(2)?.CalibrationId ?? "";
                EngineHours2 = engList[1].EngineRunTime.ToString("0.#", _nfi);
                EngineLabel1 = "S:";
                EngineLabel2 = "P:";

            }
            // With three engines the labels become S:, P: and C:.
            if (profile.NumberOfEngines >= 3)
            {
                IsVisible3 = true;
                SerialNumber3 = profile.GetEngineInfo(3)?.SerialNumber ?? "";
                SoftwareID3 = profile.GetEngineInfo(3)?.SoftwareId ?? "";
                CalibrationID3 = profile.GetEngineInfo(3)?.CalibrationId ?? "";
                EngineHours3 = engList[2].EngineRunTime.ToString("0.#", _nfi);
                EngineLabel3 = "C:";
            }

            // With exactly four engines, EngineLabel3 is overwritten from C: to SC:, giving S:,
            // P:, SC:, PC:. A count above four passes the two earlier checks but not this one, so
            // slot 4 stays hidden.
            if (profile.NumberOfEngines == 4)
            {
                IsVisible4 = true;
                SerialNumber4 = profile.GetEngineInfo(4)?.SerialNumber ?? "";
                SoftwareID4 = profile.GetEngineInfo(4)?.SoftwareId ?? "";
                CalibrationID4 = profile.GetEngineInfo(4)?.CalibrationId ?? "";
                EngineHours4 = engList[3].EngineRunTime.ToString("0.#", _nfi);
                EngineLabel3 = "SC:";
                EngineLabel4 = "PC:";
            }

            ModuleID = profile.ModuleId;

            // The view is built after every property is set, so its bindings read filled values on
            // first display.
            View = new EngineDetailView
            {
                BindingContext = this
            };
        }

		#region public attributes

        /// <summary>
        /// String != compares by value, so these setters notify only when the text actually
        /// changes.
        /// </summary>
        public string SerialNumber1
        {
            get { return _serialNumber1; }
            set 
            { 
                if (value != _serialNumber1) 
                { 
                    _serialNumber1 = value; 
                    OnPropertyChanged("SerialNumber1"); 
                } 
            }
        }

        public string SerialNumber2
        {
            get { return _serialNumber2; }
            set
            {
                if (value != _serialNumber2)
                {
                    _serialNumber2 = value;
                    OnPropertyChanged("SerialNumber2");
                }
            }
        }

        public string SerialNumber3
        {
            get { return _serialNumber3; }
            set
            {
                if (value != _serialNumber3)
                {
                    _serialNumber3 = value;
                    OnPropertyChanged("SerialNumber3");
                }
            }
        }

        public string SerialNumber4
        {
            get { return _serialNumber4; }
            set
            {
                if (value != _serialNumber4)
                {
                    _serialNumber4 = value;
                    OnPropertyChanged("SerialNumber4");
                }
            }
        }

        public string SoftwareID1
        {
            get { return _softwareID1; }
            set
            {
                if (value != _softwareID1)
                {
                    _softwareID1 = value;
                    OnPropertyChanged("SoftwareID1");
                }
            }
        }

        public string SoftwareID2
        {
            get { return _softwareID2; }
            set
            {
                if (value != _softwareID2)
                {
                    _softwareID2 = value;
                    OnPropertyChanged("SoftwareID2");
                }
            }
        }

        public string SoftwareID3
        {
            get { return _softwareID3; }
            set
            {
                if (value != _softwareID3)
                {
                    _softwareID3 = value;
                    OnPropertyChanged("SoftwareID3");
                }
            }
        }

        public string SoftwareID4
        {
            get { return _softwareID4; }
            set
            {
                if (value != _softwareID4)
                {
                    _softwareID4 = value;
                    OnPropertyChanged("SoftwareID4");
                }
            }
        }

        public string CalibrationID1
        {
            get { return _calibrationID1; }
            set
            {
                if (value != _calibrationID1)
                {
                    _calibrationID1 = value;
                    OnPropertyChanged("CalibrationID1");
                }
            }
        }

        public string CalibrationID2
        {
            get { return _calibrationID2; }
            set
            {
                if (value != _calibrationID2)
                {
                    _calibrationID2 = value;
                    OnPropertyChanged("CalibrationID2");
                }
            }
        }

        public string CalibrationID3
        {
            get { return _calibrationID3; }
            set
            {
                if (value != _calibrationID3)
                {
                    _calibrationID3 = value;
                    OnPropertyChanged("CalibrationID3");
                }
            }
        }

        public string CalibrationID4
        {
            get { return _calibrationID4; }
            set
            {
                if (value != _calibrationID4)
                {
                    _calibrationID4 = value;
                    OnPropertyChanged("CalibrationID4");
                }
            }
        }

        public string EngineHours1
        {
            get { return _engineHours1; }
            set
            {
                if (value != _engineHours1)
                {
                    _engineHours1 = value;
                    OnPropertyChanged("EngineHours1");
                }
            }
        }

        public string EngineHours2
        {
            get { return _engineHours2; }
            set
            {
                if (value != _engineHours2)
                {
                    _engineHours2 = value;
                    OnPropertyChanged("EngineHours2");
                }
            }
        }

        public string EngineHours3
        {
            get { return _engineHours3; }
            set
            {
                if (value != _engineHours3)
                {
                    _engineHours3 = value;
                    OnPropertyChanged("EngineHours3");
                }
            }
        }
        public string EngineHours4
        {
            get { return _engineHours4; }
            set
            {
                if (value != _engineHours4)
                {
                    _engineHours4 = value;
                    OnPropertyChanged("EngineHours4");
                }
            }
        }

        /// <summary>
        /// The label setters notify on every assignment, including the overwrite of EngineLabel3
        /// for four engines.
        /// </summary>
        public string EngineLabel1
        {
            get { return _engineLabel1; }
            set
            {
                _engineLabel1 = value;
                OnPropertyChanged("EngineLabel1");
            }
        }
        
        public string EngineLabel2
        {
            get { return _engineLabel2; }
            set
            {
                _engineLabel2 = value;
                OnPropertyChanged("EngineLabel2");
            }
        }

        public string EngineLabel3
        {
            get { return _engineLabel3; }
            set
            {
                _engineLabel3 = value;
                OnPropertyChanged("EngineLabel3");
            }
        }

        public string EngineLabel4
        {
            get { return _engineLabel4; }
            set
            {
                _engineLabel4 = value;
                OnPropertyChanged("EngineLabel4");
            }
        }

        public string ModuleID
        {
            get { return _moduleID; }
            set
            {
                if (value != _moduleID)
                {
                    _moduleID = value;
                    OnPropertyChanged("ModuleID");
                }
            }
        }
        #endregion public attributes

        /// <summary>
        /// This model holds no subscriptions or resources, so there is nothing to release here.
        /// </summary>
        public void CleanUp()
        {
        }
    }
}
