/*
 * Backs the boat profile form. It loads a stored profile, or starts a blank one for a newly
 * scanned module, into bindable fields for each engine, lets the user pick one to four engines,
 * validates the entry and writes it back through the profile service. One constructor serves a
 * scanned device: it looks the profile up by module address, and a save is followed by a Bluetooth
 * connect. The other serves an existing profile opened from a list, and a save is followed by
 * popping the page. SetDataFromSavedProfile is the one path that copies profile data into the
 * form, and it runs again after a cloud login triggers an engine sync. Messages from the serial
 * number behavior and the cloud service drive page validity and refresh, and Page_Disappearing
 * drops those subscriptions.
 */
using GenericDataAccess.Profile;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Behaviors;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Profile
{
    public class BoatProfileViewModel : BaseViewModel
    {
        #region Private items

        /// <summary>
        /// Template of four false flags, one per engine slot. SetNumberOfEngines copies it into
        /// fresh lists, so the template itself is only read.
        /// </summary>
        private readonly bool[] falseVals = new bool[4];

        private bool _isValid = true;
        private string _boatName = string.Empty;
        private GenericDataAccess.ConnectedModules.IDeviceInfo _deviceInfo;
        /// <summary>
        /// True only for the scanned-device constructor. It makes a successful save connect to the
        /// module instead of just popping the page, and it stops GetProfileData from running its
        /// sync.
        /// </summary>
        private bool _fromScanPage;
        /// <summary>
        /// Number format of the current UI culture, assigned only in SetDataFromSavedProfile. The
        /// same format displays hours and capacity and parses the capacity back, so the text
        /// round-trips with the same decimal separator. While it is null, the parse calls use the
        /// current culture instead.
        /// </summary>
        private NumberFormatInfo _nfi;
        private ICloudService _cloud;
        private IBLEService _BLE;

        // these are for binding purposes

        private string _title;
        private bool _isLoggedIn;
        private int _numOfEngines;
        /// <summary>
        /// One flag per engine button, with only the chosen count set; these flags drive the
        /// selected-button colors.
        /// </summary>
        private List<bool> _engSelected;

        /// <summary>
        /// One flag per engine form, with the first N set, so the forms for engines 1 to N are
        /// shown.
        /// </summary>
        private List<bool> _showEngineForms;

        private ObservableCollection<GenericDataAccess.Profile.IBoatProfile> _profileList;

        private string _engineSerialNumber1;
        private string _engineSerialNumber2;
        private string _engineSerialNumber3;
        private string _engineSerialNumber4;
        private string _fuelUnitText;
        private string _fuelTankCapacity;

        private bool _engineSerialNumber1IsValid;
        private bool _engineSerialNumber2IsValid;
        private bool _engineSerialNumber3IsValid;
        private bool _engineSerialNumber4IsValid;

        private string _warrantyState1;
        private string _warrantyState2;
        private string _warrantyState3;
        private string _warrantyState4;

        private ObservableCollection<EngineDetails> _engine1List;
        private ObservableCollection<EngineDetails> _engine2List;
        private ObservableCollection<EngineDetails> _engine3List;
        private ObservableCollection<EngineDetails> _engine4List;
        private string _engineHours1;
        private string _engineHours2;
        private string _engineHours3;
        private string _engineHours4;
        private string _registrationCountry1;
        private string _registrationCountry2;
        private string _registrationCountry3;
        private string _registrationCountry4;

        private bool _serialNumberEntryVisible;
        private bool _isSyncing;

        #endregion Private items

        #region Public items

        public IBoatProfile BoatProfile { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Set by the serial number validation message. OnSaveExecuted checks it first and refuses
        /// to save while it is false.
        /// </summary>
        public bool PageIsValid
        {
            get => _isValid;
            set
            {
                if (value != _isValid)
                {
                    _isValid = value;
                    OnPropertyChanged("PageIsValid");
                }
            }
        }

        /// <summary>
        /// True once BoatName has at least one character; a name made only of spaces still counts.
        /// </summary>
        public bool HasBoatName
        {
            get => BoatName.Length > 0;
        }

        public bool ExistingVessel { get; set; }   // used to ensure boat list is mapped to IBoatProfile rather than this view model
        public string OrigBoatName { get; set; }   // used to decide on boat name duplication as we create a new BoatProfileViewModel whenever we edit.  Subsequent checks see the same view model as being different  

        public string ModuleId { get; set; }

        public string BoatName
        {
            get => _boatName;
            set
            {
                if (value != _boatName)
                {
                    _boatName = value;
                    OnPropertyChanged("BoatName");
                }
            }
        }

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                if (value != _isLoggedIn)
                {
                    _isLoggedIn = value;
                    OnPropertyChanged("IsLoggedIn");
                }
            }
        }

        public int NumberOfEngines
        {
            get => _numOfEngines;
            set
            {
                if (value != _numOfEngines)
                {
                    _numOfEngines = value;
                    OnPropertyChanged("NumberOfEngines");
                }
            }
        }

        public List<bool> EnginesSelected
        {
            get => _engSelected;
            set
            {
                if (value != _engSelected)
                {
                    _engSelected = value;
                    OnPropertyChanged("EnginesSelected");
                }
            }
        }

        public List<bool> ShowEngineForms
        {
            get => _showEngineForms;
            set
            {
                if (value != _showEngineForms)
                {
                    _showEngineForms = value;
                    OnPropertyChanged("ShowEngineForms");
                }
            }
        }

        /// <summary>
        /// Unlike the guarded properties above, this raises a change notification on every set,
        /// even when the same list is assigned.
        /// </summary>
        public ObservableCollection<IBoatProfile> ProfileList
        {
            get => _profileList;
            set
            {
                _profileList = value;
                OnPropertyChanged("ProfileList");
            }
        }

        // We only hold these for the form - they are not pushed to the BoatProfile from here
        // exceptions are the batch loader (it sets the view model directly) and BoatList view

        public string EngineSerialNumber1
        {
            // This setter, like the other per-engine setters below, raises a change notification
            // on every assignment without comparing values.
            get => _engineSerialNumber1;
            set { _engineSerialNumber1 = value; OnPropertyChanged("EngineSerialNumber1"); }
        }

        public string EngineSerialNumber2
        {
            get => _engineSerialNumber2;
            set { _engineSerialNumber2 = value; OnPropertyChanged("EngineSerialNumber2"); }
        }

        public string EngineSerialNumber3
        {
            get => _engineSerialNumber3;
            set { _engineSerialNumber3 = value; OnPropertyChanged("EngineSerialNumber3"); }
        }

        public string EngineSerialNumber4
        {
            get => _engineSerialNumber4;
            set { _engineSerialNumber4 = value; OnPropertyChanged("EngineSerialNumber4"); }
        }

        public bool EngineSerialNumber1IsValid
        {
            get => _engineSerialNumber1IsValid;
            set
            {
                _engineSerialNumber1IsValid = value;
                OnPropertyChanged("EngineSerialNumber1IsValid");
            }
        }

        public bool EngineSerialNumber2IsValid
        {
            get => _engineSerialNumber2IsValid;
            set
            {
                _engineSerialNumber2IsValid = value;
                OnPropertyChanged("EngineSerialNumber2IsValid");
            }
        }

        public bool EngineSerialNumber3IsValid
        {
            get => _engineSerialNumber3IsValid;
            set
            {
                _engineSerialNumber3IsValid = value;
                OnPropertyChanged("EngineSerialNumber3IsValid");
            }
        }

        public bool EngineSerialNumber4IsValid
        {
            get => _engineSerialNumber4IsValid;
            set
            {
                _engineSerialNumber4IsValid = value;
                OnPropertyChanged("EngineSerialNumber4IsValid");
            }
        }

        public string WarrantyState1
        {
            get => _warrantyState1;
            set { _warrantyState1 = value; OnPropertyChanged("WarrantyState1"); }
        }

        public string WarrantyState2
        {
            get => _warrantyState2;
            set { _warrantyState2 = value; OnPropertyChanged("WarrantyState2"); }
        }

        public string WarrantyState3
        {
            get => _warrantyState3;
            set { _warrantyState3 = value; OnPropertyChanged("WarrantyState3"); }
        }

        public string WarrantyState4
        {
            get => _warrantyState4;
            set { _warrantyState4 = value; OnPropertyChanged("WarrantyState4"); }
        }

        public ObservableCollection<EngineDetails> Engine1List
        {
            get => _engine1List;
            set { _engine1List = value; OnPropertyChanged("Engine1List"); }
        }

        public ObservableCollection<EngineDetails> Engine2List
        {
            get => _engine2List;
            set { _engine2List = value; OnPropertyChanged("Engine2List"); }
        }

        public ObservableCollection<EngineDetails> Engine3List
        {
            get => _engine3List;
            set { _engine3List = value; OnPropertyChanged("Engine3List"); }
        }

        public ObservableCollection<EngineDetails> Engine4List
        {
            get => _engine4List;
            set { _engine4List = value; OnPropertyChanged("Engine4List"); }
        }

        public string FuelTankCapacity
        {
            get => _fuelTankCapacity;
            set { _fuelTankCapacity = value; OnPropertyChanged("FuelTankCapacity"); }
        }

        public string EngineHours1
        {
            get => _engineHours1;
            set { _engineHours1 = value; OnPropertyChanged("EngineHours1"); }
        }

        public string EngineHours2
        {
            get => _engineHours2;
            set { _engineHours2 = value; OnPropertyChanged("EngineHours2"); }
        }

        public string EngineHours3
        {
            get => _engineHours3;
            set { _engineHours3 = value; OnPropertyChanged("EngineHours3"); }
        }

        public string EngineHours4
        {
            get => _engineHours4;
            set { _engineHours4 = value; OnPropertyChanged("EngineHours4"); }
        }

        public string RegistrationCountry1
        {
            get => _registrationCountry1; set { _registrationCountry1 = value; OnPropertyChanged("RegistrationCountry1"); }
        }

        public string RegistrationCountry2
        {
            get => _registrationCountry2; set { _registrationCountry2 = value; OnPropertyChanged("RegistrationCountry2"); }
        }

        public string RegistrationCountry3
        {
            get => _registrationCountry3; set { _registrationCountry3 = value; OnPropertyChanged("RegistrationCountry3"); }
        }

        public string RegistrationCountry4
        {
            get => _registrationCountry4; set { _registrationCountry4 = value; OnPropertyChanged("RegistrationCountry4"); }
        }

        public string FuelUnitText
        {
            get => _fuelUnitText;
            set { _fuelUnitText = value; OnPropertyChanged("FuelUnitText"); }
        }

        public bool SerialNumberEntryVisible
        {
            get => _serialNumberEntryVisible;
            set
            {
                _serialNumberEntryVisible = value;
                OnPropertyChanged("SerialNumberEntryVisible");
            }
        }

        /// <summary>
        /// Set by SyncEnginesForEngineSerialData and cleared by GetProfileData once the form has
        /// been reloaded from the profile.
        /// </summary>
        public bool IsSyncing
        {
            get => _isSyncing;
            set
            {
                _isSyncing = value;
                OnPropertyChanged("IsSyncing");
            }
        }

        /// <summary>
        /// Each engine button command calls SetNumberOfEngines with its fixed count, from one to
        /// four.
        /// </summary>
        public ICommand SetEngines1 { get; set; }
        public ICommand SetEngines2 { get; set; }
        public ICommand SetEngines3 { get; set; }
        public ICommand SetEngines4 { get; set; }

        public ICommand CancelChanges { get; set; }
        public ICommand SaveChanges { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand ProfileTapCommand { get; set; }
        public ICommand MppPurchaseCommand { get; set; }

        #endregion Public items

        #region Constructors

        // From Dashboard - boat tap, boat wifi, over-air download where no profile exists
        public BoatProfileViewModel(GenericDataAccess.ConnectedModules.IDeviceInfo deviceInfo)
        {
            // Starts as a new vessel. SetDataFromSavedProfile flips this to true if a stored
            // profile for this module address is found.
            ExistingVessel = false;

            _BLE = DependencyService.Get<IBLEService>();
            _deviceInfo = deviceInfo;

            // assume this is coming from the scan page
            _fromScanPage = true;

            SetCommands();

            SubscribeToMessages();

            // Set before the lookup, because SetDataFromSavedProfile overwrites it with the edit
            // title when a stored profile exists; only a boat with no stored profile keeps this
            // title.
            Title = AppResources.AddNewBoat.ToUpper();

            BoatProfile = GetProfileData(deviceInfo.Address);

            if (BoatProfile != null)
            {
                // Sets the engine count before copying data, because EngineName reads
                // NumberOfEngines while the details for each engine are built.
                SetNumberOfEngines(BoatProfile.NumberOfEngines);
                SetDataFromSavedProfile(BoatProfile);
            }
            else
            {
                // this will be an existing scanned list, so no editing
                ModuleId = deviceInfo.Address;
                // With no stored profile, the form starts with one engine and zero capacity.
                // ModuleId comes from the scanned address, so a later save creates the profile for
                // this module.
                FuelTankCapacity = "0";
                SetNumberOfEngines(1);
            }

            // The profile list is filled only here, so the user can pick an existing profile to
            // attach to the scanned module through ProfileTapCommand.
            PopulateProfiles();

            SetFuelUnits();

            _cloud = DependencyService.Get<ICloudService>();
            // _cloud is assigned last in the constructor; GetProfileData reads _cloud, so it needs
            // this assignment.
            IsLoggedIn = _cloud.IsUserAuthenticated;
        }

        private void SubscribeToMessages()
        {
            // Each validation message replaces PageIsValid with the latest result, so across the
            // four serial fields the most recent validation decides whether saving is allowed.
            MessagingCenter.Subscribe<SerialNumberBehavior, bool>(this, "ENGINE_SERIAL_VALIDATION", (sender, payload) => OnSerialNumberValidation(payload));

            MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate",
                (service, value) => {
                    // Only a switch to authenticated triggers a refresh; a false payload is
                    // ignored.
                    if (value)
                    {
                        GetProfileData();
                    }
                });
        }

        /// <summary>
        /// Counterpart to SubscribeToMessages; it removes both subscriptions registered for this
        /// instance.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<SerialNumberBehavior, bool>(this, "ENGINE_SERIAL_VALIDATION");
            MessagingCenter.Unsubscribe<ICloudService, bool>(this, "CloudAuthUpdate");
        }

        private void OnSerialNumberValidation(bool isValid)
        {
            PageIsValid = isValid;
        }

        // From Dashboard - List View tap
        public BoatProfileViewModel(IBoatProfile profile)
        {
            // Opened from the list, so a save pops the page instead of connecting, and
            // GetProfileData is allowed to sync.
            _fromScanPage = false;

            _BLE = DependencyService.Get<IBLEService>();

            SetCommands();

            SubscribeToMessages();

            BoatProfile = profile;

            // The engine count comes first, as in the scan constructor, because EngineName reads
            // it while details are built. The profile passed in must not be null, since it is
            // dereferenced here straight away.
            SetNumberOfEngines(BoatProfile.NumberOfEngines);
            SetDataFromSavedProfile(BoatProfile);
            SetFuelUnits();

            _cloud = DependencyService.Get<ICloudService>();
            IsLoggedIn = _cloud.IsUserAuthenticated;
        }

        #endregion Constructors

        #region Commands

        /// <summary>
        /// Binds each command to its handler. The async handlers are wrapped in lambdas, so
        /// executing a command starts the task without the caller awaiting it.
        /// </summary>
        private void SetCommands()
        {
            CancelChanges = new Command(async () => await OnCancelExecuted());
            SaveChanges = new Command(async () => await OnSaveExecuted());
            SetEngines1 = new Command(() => SetNumberOfEngines(1));
            SetEngines2 = new Command(() => SetNumberOfEngines(2));
            SetEngines3 = new Command(() => SetNumberOfEngines(3));
            SetEngines4 = new Command(() => SetNumberOfEngines(4));
            // The tapped item arrives as the command parameter and is type-checked in
            // OnProfileTapExecuted.
            ProfileTapCommand = new Command(async (arg) => await OnProfileTapExecuted(arg));
            EditCommand = new Command(async () => await OnEditExecuted());
            MppPurchaseCommand = new Command(async () => await OnMppPurchaseExecuted());
        }

        #endregion Commands

        #region Top Level Logic
        /// <summary>
        /// Runs as async void from the cloud auth message. It acts only for a loaded profile opened
        /// from the list while the user is authenticated. If any locally stored engine record for
        /// the user is unsynced, it syncs the engines before reloading the form.
        /// </summary>
        public async void GetProfileData()
        {
            if ((BoatProfile != null) && _cloud.IsUserAuthenticated && !_fromScanPage)
            {
                IsLoggedIn = _cloud.IsUserAuthenticated;                

                // Check the locally stored engine records for any that are not synced
                var boatProfiles = DependencyService.Get<GenericDataAccess.IRepositoryHelper>().GetAllFromRepository<GenericDataAccess.Profile.IEngineInfo>(_cloud.UserId, true);
                // A single unsynced engine record is enough to trigger the sync; when all records
                // are synced, the form is just reloaded from BoatProfile.
                if (boatProfiles.Any(y => y.IsSynced == false))
                {
                    // Offline Mode (out of Cloud Sync)
                    await SyncEnginesForEngineSerialData();
                }

                // Reloads every form field from BoatProfile, after the sync when one ran.
                SetDataFromSavedProfile(BoatProfile);

                IsSyncing = false;
            }
        }

        /// <summary>
        /// Copies one stored profile into every bound form field: name, serial numbers in upper
        /// case, serial validity, warranty state, one EngineDetails entry per slot, hours, capacity
        /// in display units, engine count and registration countries. It also records the original
        /// name for the duplicate check, marks the vessel as existing, and is the only place that
        /// assigns _nfi.
        /// </summary>
        private void SetDataFromSavedProfile(IBoatProfile savedProfile)
        {
            Title = AppResources.EditBoat.ToUpper();
            ModuleId = savedProfile.ModuleId;
            BoatName = savedProfile.BoatName;
            // Kept so that BoatNameUnique lets an existing vessel keep its own name.
            OrigBoatName = savedProfile.BoatName;

            // for some reason API is sending serial numbers all lower case - likely a DB issue as that's how its stored??
            string esn1 = savedProfile.GetEngineInfo(1)?.SerialNumber;   
            EngineSerialNumber1 = esn1;
            // Non-empty serials are upper-cased, so a stored "1a234567" shows as "1A234567"; null
            // and empty values pass through unchanged.
            EngineSerialNumber1 = ((esn1 != null) && (esn1.Length > 0)) ? EngineSerialNumber1.ToUpper() : EngineSerialNumber1;
            
            string esn2 = savedProfile.GetEngineInfo(2)?.SerialNumber;
            EngineSerialNumber2 = esn2;
            EngineSerialNumber2 = ((esn2 != null) && (esn2.Length > 0)) ? EngineSerialNumber2.ToUpper() : EngineSerialNumber2;
            
            string esn3 = savedProfile.GetEngineInfo(3)?.SerialNumber;
            EngineSerialNumber3 = esn3;
            EngineSerialNumber3 = ((esn3 != null) && (esn3.Length > 0)) ? EngineSerialNumber3.ToUpper() : EngineSerialNumber3;
            
            string esn4 = savedProfile.GetEngineInfo(4)?.SerialNumber;
            EngineSerialNumber4 = esn4;
            EngineSerialNumber4 = ((esn4 != null) && (esn4.Length > 0)) ? EngineSerialNumber4.ToUpper() : EngineSerialNumber4;

            // A serial counts as valid when its engine record has a non-empty model number. A
            // missing record or model makes the lifted comparison null, which gives false.
            EngineSerialNumber1IsValid = savedProfile.GetEngineInfo(1)?.ModelNumber?.Length > 0;
            EngineSerialNumber2IsValid = savedProfile.GetEngineInfo(2)?.ModelNumber?.Length > 0;
            EngineSerialNumber3IsValid = savedProfile.GetEngineInfo(3)?.ModelNumber?.Length > 0;
            EngineSerialNumber4IsValid = savedProfile.GetEngineInfo(4)?.ModelNumber?.Length > 0;

            WarrantyState1 = GetWarrantyState(1, savedProfile);
            WarrantyState2 = GetWarrantyState(2, savedProfile);
            WarrantyState3 = GetWarrantyState(3, savedProfile);
            WarrantyState4 = GetWarrantyState(4, savedProfile);

            // Engine details
            Engine1List = new ObservableCollection<EngineDetails>();
            Engine2List = new ObservableCollection<EngineDetails>();
            Engine3List = new ObservableCollection<EngineDetails>();
            Engine4List = new ObservableCollection<EngineDetails>();

            // The loop adds one entry to each of the four lists, including slots beyond
            // NumberOfEngines; the registration countries at the end of the method read index 0 of
            // each list.
            for (int i = 1; i < 5; i++)
            {
                var newEngineDetails = new EngineDetails
                {
                    Name = EngineName(i),
                    SerialNumber = ((savedProfile.GetEngineInfo(i)?.SerialNumber != null) && (savedProfile.GetEngineInfo(i)?.SerialNumber.Length > 0)) ? savedProfile.GetEngineInfo(i)?.SerialNumber.ToUpper() : savedProfile.GetEngineInfo(i)?.SerialNumber,
                    ModelNumber = savedProfile.GetEngineInfo(i)?.ModelNumber,
                    Description = savedProfile.GetEngineInfo(i)?.Description,
                    HorsePower = savedProfile.GetEngineInfo(i)?.HorsePower,
                    Displacement = savedProfile.GetEngineInfo(i)?.Displacement,
                    NumberOfCylinders = savedProfile.GetEngineInfo(i)?.NumberOfCylinders,
                    GearRatio = savedProfile.GetEngineInfo(i)?.GearRatio,
                    Year = savedProfile.GetEngineInfo(i)?.YearBuilt,
                    WarrantyStartDate = savedProfile.GetEngineInfo(i)?.WarrantyStartDate,
                    WarrantyEndDate = savedProfile.GetEngineInfo(i)?.WarrantyEndDate,
                    ExtendedEndDate = savedProfile.GetEngineInfo(i)?.ExtendedWarrantyEndDate,
                    ExtendedLevel = savedProfile.GetEngineInfo(i)?.ExtendedWarrantyLevel,
                    RegistrationCountry = savedProfile.GetEngineInfo(i).RegistrationCountry
                };

                if (i == 1)
                {
                    Engine1List.Add(newEngineDetails);
                }
                if (i == 2)
                {
                    Engine2List.Add(newEngineDetails);
                }
                if (i == 3)
                {
                    Engine3List.Add(newEngineDetails);
                }
                if (i == 4)
                {
                    Engine4List.Add(newEngineDetails);
                }
            }

            // specific numeric formatting
            // runtime is the motor hours from the module count, and laid down the the profile database if present
            _nfi = NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo());

            // Runtime is shown with one decimal in the UI culture, so 12.34 becomes "12.3", or
            // "12,3" where comma is the decimal separator. A missing engine record leaves the
            // field null.
            EngineHours1 = savedProfile.GetEngineInfo(1)?.Runtime.ToString("F1", _nfi);
            EngineHours2 = savedProfile.GetEngineInfo(2)?.Runtime.ToString("F1", _nfi);
            EngineHours3 = savedProfile.GetEngineInfo(3)?.Runtime.ToString("F1", _nfi);
            EngineHours4 = savedProfile.GetEngineInfo(4)?.Runtime.ToString("F1", _nfi);

            // Capacity is stored in liters. It is converted to the user's display unit, then
            // formatted with the same number format later used to parse it back.
            FuelTankCapacity = FuelUnitConverters.ConvertLitersToDisplayDouble(savedProfile.FuelTankCapacity, 1).ToString(_nfi);
            // Reapplied from the profile, which rebuilds both engine selection lists.
            SetNumberOfEngines(savedProfile.NumberOfEngines);

            // Marks the vessel as existing, so BoatNameUnique accepts its unchanged original name.
            ExistingVessel = true;

            RegistrationCountry1 = Engine1List[0].RegistrationCountry;
            RegistrationCountry2 = Engine2List[0].RegistrationCountry;
            RegistrationCountry3 = Engine3List[0].RegistrationCountry;
            RegistrationCountry4 = Engine4List[0].RegistrationCountry;
        }

        /// <summary>
        /// Picks the display heading for engine slot num. A single-engine boat uses the generic
        /// engine heading for every slot. Otherwise slots 1 to 4 map to starboard, port, starboard
        /// center and port center, and any other number gets a generic heading. The result depends
        /// on NumberOfEngines at the time of the call.
        /// </summary>
        private string EngineName(int num)
        {
            if (NumberOfEngines == 1)
            {
                return AppResources.EngineDetails;
            }

            switch (num)
            {
                case 1:
                    return AppResources.StarboardDetails;

                case 2:
                    return AppResources.PortDetails;

                case 3:
                    return AppResources.StarboardCenterDetails;

                case 4:
                    return AppResources.PortCenterDetails;

                default:
                    return AppResources.Detail;

            }
        }

        /// <summary>
        /// Classifies the warranty for engine slot num from end dates stored as tick counts. No
        /// record, or an end date of null or 0, gives NA; an end date of today or later gives
        /// Active. A past end date gives Active only when the extended end date is non-zero and
        /// after today, otherwise Expires. So a base end of yesterday with an extended end next
        /// year gives Active, and with no extended date gives Expires.
        /// </summary>
        private string GetWarrantyState(int num, IBoatProfile savedProfile)
        {
            if ((savedProfile.GetEngineInfo(num)?.WarrantyEndDate != null) && (savedProfile.GetEngineInfo(num)?.WarrantyEndDate != 0))
            {
                // warranty state band (other baseline state is default of Active and white icon background)
                // TAP 5852 - mix of date objects and ticks
                if ((savedProfile.GetEngineInfo(num)?.WarrantyEndDate) != null)
                {
                    if (new DateTime((long)savedProfile.GetEngineInfo(num).WarrantyEndDate) < DateTime.Today)
                    {
                        if ((savedProfile.GetEngineInfo(num).ExtendedWarrantyEndDate != null) && (savedProfile.GetEngineInfo(num).ExtendedWarrantyEndDate != 0))
                        {
                            if (savedProfile.GetEngineInfo(num).ExtendedWarrantyEndDate != null)
                            {
                                if (new DateTime((long)savedProfile.GetEngineInfo(num).ExtendedWarrantyEndDate) > DateTime.Today)
                                {
                                    return AppResources.Active;
                                }
                                return AppResources.Expires;
                            }
                        }
                    }
                    else
                    {
                        return AppResources.Active;
                    }
                    return AppResources.Expires;
                }
            }
            return AppResources.NA;
        }

        /// <summary>
        /// Updates the engine count and builds both flag lists as new instances, so the
        /// reference-comparing setters raise notifications. The count must be 1 to 4, because it
        /// indexes a four-slot list. For 2 engines, EnginesSelected becomes false, true, false,
        /// false and ShowEngineForms becomes true, true, false, false.
        /// </summary>
        private void SetNumberOfEngines(int numOfEngines)
        {
            // Create an array of bools which set the SelectedItem colors from ColorIsSelectedConverter
            List<bool> popHoldforRegSize = new List<bool>(falseVals);
            List<bool> showEngineForms = new List<bool>(falseVals);

            NumberOfEngines = numOfEngines;

            // Only the button for the chosen count is marked, while the loop below marks every
            // form up to that count.
            popHoldforRegSize[numOfEngines - 1] = true;
            for (int i = 0; i <= numOfEngines - 1; i++)
            {
                showEngineForms[i] = true;
            }

            ShowEngineForms = showEngineForms;
            EnginesSelected = popHoldforRegSize;
        }

        private void SetFuelUnits()
        {
            // Label text for the capacity unit, taken from the fuel unit setting.
            FuelUnitText = FuelUnitConverters.GetFuelUOM();
        }

        #endregion Top Level Logic

        #region Action Handlers

        /// <summary>
        /// Leaves the page; nothing typed in the form is written to the profile.
        /// </summary>
        private async Task OnCancelExecuted()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the edit page on this same view model. If a module is connected and this profile
        /// is the current one, the user must first confirm a disconnect. The page is pushed only
        /// after the disconnect completes, and cancelling does nothing.
        /// </summary>
        private async Task OnEditExecuted()
        {
            bool isModuleConnected = _BLE.IsModuleConnected;
            bool isCurrentProfile = DependencyService.Get<IProfileService>().Current?.Id == BoatProfile.Id;
            if (isModuleConnected & isCurrentProfile)
            {
                await PopupNavigation.Instance.PushAsync(new Controls.Popups.ModalAlertPage(
                    AppResources.ProfileInUse,
                    AppResources.YouMustDisconnectInOrderToEditThisProfile,
                    AppResources.Disconnect, async () =>
                    {
                        SystemLog.Instance.Info("BoatProfileListView.OnItemSelected : Disconnect from module before editing the currently connected profile.");
                        await _BLE.Disconnect(false, true);
                        // TAP 5828 Hitting Edit button then Disconnect with a connected vessel profile did not display BoatProfile Page.
                        BoatProfilePage ProfilePage = new BoatProfilePage(this);
                        await Application.Current.MainPage.Navigation.PushAsync(ProfilePage);
                    }, AppResources.Cancel, () => { }), true);
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushAsync(new BoatProfilePage(this));
            }
        }

        /// <summary>
        /// Sets IsSyncing and runs only the engine sync through the sync service; GetProfileData
        /// clears IsSyncing after this returns.
        /// </summary>
        private async Task SyncEnginesForEngineSerialData()
        {
            IsSyncing = true;

            MetricsManager.TrackEvent(eEventCategory.User, "User Action", new Dictionary<string, string> { { "Action", "Sync Engines" } });
            SystemLog.Instance.Info("Sync Engines initiated.");

            // The purpose of this function is only to sync the engines info in case the engine update runs first, then OnResume "Sync Profile" never happens
            // This could happen online or offline, the SyncBoatProfiles method manages whether it syncs boat profiles for the user or not

            var syncService = DependencyService.Get<ISyncService>();
            // A one-task list with a success array of the same length, passed together to
            // SyncBoatProfiles.
            var syncTasks = new Func<bool, bool, Task>[] { syncService.SyncEngines };
            var syncSuccessArray = new bool[syncTasks.Length];

            await syncService.SyncBoatProfiles(true, true, syncSuccessArray, syncTasks);

            SystemLog.Instance.Info("Sync Engines completed.");
        }

        /// <summary>
        /// Validates in a fixed order and shows one alert for the first failure: serial numbers, a
        /// non-empty name, a unique name, then a parseable capacity. Only when all checks pass does
        /// it save, then connect to the scanned module or pop back, and record the metric.
        /// </summary>
        private async Task OnSaveExecuted()
        {
            if (PageIsValid)
            {
                if (HasBoatName)
                {
                    if (BoatNameUnique())
                    {
                        if (FuelTankCapacityValid())
                        {
                            // The save runs before navigation, so the profile is stored before the
                            // connect or the page pop.
                            SaveProfileToDatabase();
                            if (_fromScanPage)
                            {
                                await ConnectToProfile();
                            }
                            else
                            {
                                await Application.Current.MainPage.Navigation.PopAsync();
                            }

                            MetricsManager.TrackEvent(eEventCategory.User, "User Action", new Dictionary<string, string> { { "Action", "Boat Profile Saved" } });
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new Controls.Popups.ModalAlertPage(
                                AppResources.FuelCapacityInvalid,
                                AppResources.PleaseCheckYourFormatting,
                                AppResources.OK, null, false), true);
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new Controls.Popups.ModalAlertPage(
                            AppResources.DuplicateBoatName,
                            AppResources.ProfileAlreadyExistsPleaseTryAgain,
                            AppResources.OK, null, false), true);
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new Controls.Popups.ModalAlertPage(
                        AppResources.InvalidBoatName,
                        AppResources.BoatNameRequiredPleaseTryAgain,
                        AppResources.OK, null, false), true);
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new Controls.Popups.ModalAlertPage(
                    AppResources.InvaldSerialNumber,
                    AppResources.YouEnteredInvalidSerialNumberPleaseTryAgain,
                    AppResources.OK, null, false), true);
            }
        }

        private async Task OnMppPurchaseExecuted()
        {
            // The tap lock ignores repeat taps while the page opens; it is released after the push
            // and the metric.
            if (this.AcquireTapLock())
            {
                // The page and its view model are built off the UI thread. The view model receives
                // the page and the URL returned by GetMppInfoUrl from user settings.
                var mppWebViewPage = await Task.Run(() =>
                {
                    var webViewPage = new Features.WebView.WebViewPageX();
                    var viewModel = new Features.WebView.WebViewPageXViewModel(webViewPage, DependencyService.Get<IUserSettings>().GetMppInfoUrl());
                    return webViewPage;
                });

                await Application.Current.MainPage.Navigation.PushAsync(mppWebViewPage);

                MetricsManager.TrackEvent(eEventCategory.User, "User Action", new Dictionary<string, string> { { "Action", "Contoso Product Protection Hyperlink" } });

                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Compares the entered name exactly, case-sensitive, against every stored profile. A match
        /// is accepted only when editing an existing vessel whose name is unchanged. Keeping "Sea
        /// Breeze" on its own profile passes, while giving another boat the name "Sea Breeze"
        /// fails. A name no stored profile uses passes.
        /// </summary>
        private bool BoatNameUnique()
        {
            // The name is considered unique unless there is another profile with the same (we only allow 1 boat nick name per profile
            // this stops it from being shown twice in the boat list view.  If it's the same profile we're editing, we need to indicate
            // that it is ok..

            if (DependencyService.Get<IProfileService>().GetProfiles().Where(p => p.BoatName == BoatName).ToList().Count > 0)
            {
                if (ExistingVessel && BoatName.Equals(OrigBoatName))    // TAP 5868, add unique name if same as map marker name
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only checks that the text parses under _nfi; the value is parsed again when the profile
        /// is saved.
        /// </summary>
        private bool FuelTankCapacityValid()
        {
            return double.TryParse(FuelTankCapacity, NumberStyles.Any, _nfi, out double result);
        }

        /// <summary>
        /// Starts the Bluetooth connection to the scanned module address, then leaves the page.
        /// _deviceInfo is set only by the scan constructor.
        /// </summary>
        private async Task ConnectToProfile()
        {
            _BLE.ConnectToDevice(_deviceInfo.Address);
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Writes the form into the profile service. A new boat gets a profile built from the form
        /// and the signed-in user's id, with a UTC tick timestamp. An existing boat is made current
        /// for the duration of the save, because serial numbers are written to whichever profile is
        /// current. Each save marks the profile not set up and not synced, switches back to the
        /// previous profile if it changed profiles, and broadcasts PROFILE_UPDATED.
        /// </summary>
        private void SaveProfileToDatabase()
        {
            var profileManager = DependencyService.Get<IProfileService>();
            bool restoreProfile = false;
            string restoreId = "";

            // if a new profile, create the Profile object and store it
            if (BoatProfile == null)
            {
                // Created from the form's module id, engine count and name. After AddNewProfile,
                // the service's current profile is read back, and the rest of the method writes to
                // it.
                BoatProfile = DependencyService.Get<GenericDataAccess.IDataObjectFactory>().CreateBoatProfile(
                    ModuleId, 
                    NumberOfEngines, 
                    BoatName, 
                    DependencyService.Get<ICloudService>().UserId, 
                    DateTime.Now.ToUniversalTime().Ticks);
                profileManager.AddNewProfile(BoatProfile);
                BoatProfile = profileManager.Current;
            }
            else
            {
                // We have a boat profile entry already, so for this context we need to make it the current profile and save it to the
                // database.  This doesn't happen when from the scan page as the connect does it.  If not save flag the current profile
                // and restore it at the end
                if (profileManager.Current == null)
                {
                    restoreProfile = true;
                    profileManager.SetOfflineProfile(BoatProfile.Id);  // on scan, there wont be a current profile, since we're not connecting, the boat profile id needs restoring
                }
                else if (profileManager.Current.Id != BoatProfile.Id)
                {
                    restoreId = profileManager.Current.Id;
                    restoreProfile = true;
                    profileManager.SetOfflineProfile(BoatProfile.Id);  // temp set since SetserialNumber works on the current profile
                }
            }

            // Every write below goes to the current profile, which at this point is the one being
            // saved.
            IBoatProfile sp = profileManager.Current;
            sp.SetSetupComplete(false);                                             // Needs to be done or the WiFibutton will not be enabled
            sp.SetIsSynced(false);                                                 // Offline mode, not synced to cloud
            profileManager.SetSerialNumbers(EngineSerialNumber1, EngineSerialNumber2, EngineSerialNumber3, EngineSerialNumber4, false);
            sp.SetNumberOfEngines(NumberOfEngines);
            sp.SetBoatName(BoatName);
            // Parsed with the same format used to display the capacity and converted from display
            // units back to liters; OnSaveExecuted has already checked that it parses.
            sp.SetFuelTankCapacity(FuelUnitConverters.ConvertDisplayDoubleToLiters(double.Parse(FuelTankCapacity, _nfi)));

            // restore the connected if there was one
            if (restoreProfile)
            {
                // Switches back to the profile that was current before the save.
                profileManager.SetOfflineProfile(restoreId);
            }

            // Broadcasts the saved profile so that other views can refresh.
            MessagingCenter.Send<IProfileService, IBoatProfile>(DependencyService.Get<IProfileService>(), "PROFILE_UPDATED", BoatProfile);
        }

        /// <summary>
        /// Returns the first stored profile whose ModuleId equals the given address. No match, or
        /// any exception during the lookup, returns null, which the scan constructor treats as a
        /// new boat.
        /// </summary>
        private IBoatProfile GetProfileData(string macAddress)
        {
            try
            {
                var profiles = DependencyService.Get<IProfileService>().GetProfiles()
                                                    .Where(p => p.ModuleId == macAddress).ToList();
                if (profiles.Count > 0)
                {
                    return profiles[0];
                }

                return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        // return an observable collection of the stored profiles. Shown in ProfileSelectionView only
        // do not pull this in this view, as it triggers on the bindings - populate just the vars we need
        public void PopulateProfiles()
        {
            // A snapshot of the stored profiles when this runs; profiles added later appear only
            // if it is called again.
            var list = DependencyService.Get<IProfileService>().GetProfiles().ToList();
            ProfileList = new ObservableCollection<IBoatProfile>(list);  // populate the list for bound selection from profilelistview
        }
        #endregion Action Handlers

        /// <summary>
        /// The page calls this when it disappears; after that, validation and cloud auth messages
        /// no longer reach this instance.
        /// </summary>
        public void Page_Disappearing()
        {
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// Attaches the scanned module to an existing profile picked from ProfileList. It makes
        /// that profile current, gives it this ModuleId, marks it not set up and not synced,
        /// broadcasts PROFILE_UPDATED and connects. A parameter that is not a profile is only
        /// logged.
        /// </summary>
        private async Task OnProfileTapExecuted(object arg)
        {
            if (arg is IBoatProfile)
            {
                var profileManager = DependencyService.Get<IProfileService>();

                profileManager.SetOfflineProfile((arg as IBoatProfile).Id);

                BoatProfile = profileManager.Current;

                BoatProfile.SetModuleId(ModuleId);   // to edit a profile and save it as existing, we must set this on the tapped on item

                BoatProfile.SetSetupComplete(false);   // i.e. set the new profile as active so that the wifi button is enabled
                BoatProfile.SetIsSynced(false);

                MessagingCenter.Send<IProfileService, IBoatProfile>(DependencyService.Get<IProfileService>(), "PROFILE_UPDATED", BoatProfile);

                await ConnectToProfile();
            }
            else
            {
                SystemLog.Instance.Error($"{nameof(BoatProfileViewModel)}.{nameof(OnProfileTapExecuted)} msg:this should have been a profile...");
            }
        }
    }
}
