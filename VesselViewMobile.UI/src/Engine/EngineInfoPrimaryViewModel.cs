/*
 * Shows live readings for up to four engines on one carousel page, along with boat speed, fuel
 * remaining and total fuel flow. The constructor builds four EngineDisplayData slots and loads
 * this page's sensor list and title from the profile's JSON. It then sets unit labels and the
 * speed unit from user settings, seeds values from the engine, fault and location services,
 * subscribes to MessagingCenter messages, and creates the view bound to itself. Each message
 * handler turns one reading per engine into text, showing a dash for engines whose IsActive flag
 * is off, and _hasActiveEngines gates most of these handlers. CleanUp unsubscribes and disposes
 * the view.
 */
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Engine.Enums;
using Newtonsoft.Json;
using VesselViewMobile.Core.Profile;
using System.Linq;
using System.Globalization;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Fuel;
using System.Collections.Generic;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Bluetooth;
using System.Threading.Tasks;

namespace VesselViewMobile.UI.Features.Engine
{
    public class EngineInfoPrimaryViewModel : BaseViewModel, ICarouselViewModel
    {
        //Fields
        private int _pageId;
        /// <summary>
        /// True only after an active-engines update reported a nonzero count, or after
        /// CheckActiveEngines found ActiveEngineCount above zero. While it is false, every reading
        /// handler except RPM skips its per-engine writes, and the fuel handler clears both fuel
        /// totals.
        /// </summary>
        private bool _hasActiveEngines = false;
        private IFaultService _faultService;
        private IEngineService _engineService;
        /// <summary>
        /// Number format taken from the device culture at construction. Decimal readings use it, so
        /// under a comma-decimal culture 12.5 volts shows as "12,5". The whole-number formats ("0")
        /// are called without it.
        /// </summary>
        private NumberFormatInfo _nfi;
        private IProfileService _profileService;
        /// <summary>
        /// Read once in SetDefaultUnitOfMeasureText and never read again. For the life of this
        /// instance it decides both the speed label and which clipped speed string OnLocationUpdate
        /// shows.
        /// </summary>
        private SpeedUnits _speedUnit;
        /// <summary>
        /// The view the constructor creates with this instance as its source; CleanUp disposes it
        /// and clears the reference.
        /// </summary>
        private EngineInfoPrimaryView _engineView;
        private ContentView _current;
        /// <summary>
        /// Null means no reading. The value is stored in liters rounded to one decimal and is
        /// converted to the display unit only when the text property is read.
        /// </summary>
        private double? _fuelRemaining = null;
        private double? _totalFuelFlow = null;
        private string _speed;
        private string _coolantUnitText;
        private string _voltageUnitText;
        private string _rpmUnitText;
        private string _pressureUnitText;
        private string _volumeUnitText;
        private string _positionUnitText;
        private string _shortDistanceUnitText;
        private string _speedUnitsText;
        private string _fuelFlowUnitsText;
        private string _timeUnitsText;
        private ICommand _addSensorDataCommand;
        /// <summary>
        /// Optional sensors chosen for this page, filled from the profile's JSON; the list stays
        /// empty when no saved page matches this page id.
        /// </summary>
        private ObservableCollection<OptionalSensors> _activeSensors;

        public bool IsScrollLocked { get; set; }

        /// <summary>
        /// Set only when the profile holds a sensor page with this page's id; otherwise it stays
        /// null.
        /// </summary>
        public string Title { get; set; }

        public ContentView View
        {
            get { return _current; }
            set
            {
                _current = value;
                OnPropertyChanged("View");
            }
        }
        /// <summary>
        /// Fixed at construction; it selects the saved sensor page and is passed on to the sensor
        /// selection page.
        /// </summary>
        public int PageId => _pageId;
        public EngineDisplayData Engine1 { get; set; }
        public EngineDisplayData Engine2 { get; set; }
        public EngineDisplayData Engine3 { get; set; }
        public EngineDisplayData Engine4 { get; set; }

        /// <summary>
        /// Converts the stored liters to the display unit, rounded to one decimal, then formats
        /// with "0.#", which drops a trailing zero: 12.0 shows "12" and 12.34 shows "12.3". A null
        /// value shows "-".
        /// </summary>
        public string FuelRemainingText
        {
            get
            {
                if (!_fuelRemaining.HasValue)
                    return "-";
                return FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelRemaining.Value, 1).ToString("0.#", _nfi);
            }
        }
        /// <summary>
        /// The setter raises a change for FuelRemainingText rather than FuelRemaining, since the
        /// text is what gets displayed. Setting an equal value, including null over null, raises
        /// nothing.
        /// </summary>
        public double? FuelRemaining
        {
            get { return _fuelRemaining; }
            set
            {
                if (value != _fuelRemaining)
                {
                    _fuelRemaining = value;
                    OnPropertyChanged("FuelRemainingText");
                }
            }
        }
        /// <summary>
        /// Uses "0.0" rather than "0.#", so a whole number keeps its decimal: 22 shows "22.0",
        /// where fuel remaining would show "22".
        /// </summary>
        public string TotalFuelFlowText
        {
            get
            {
                if (!_totalFuelFlow.HasValue)
                    return "-";
                return FuelUnitConverters.ConvertLitersToDisplayDouble(_totalFuelFlow.Value, 1).ToString("0.0", _nfi);
            }
        }
        /// <summary>
        /// Like FuelRemaining, it notifies only the formatted text property, and only when the
        /// value actually changes.
        /// </summary>
        public double? TotalFuelFlow
        {
            get { return _totalFuelFlow; }
            set
            {
                if (value != _totalFuelFlow)
                {
                    _totalFuelFlow = value;
                    OnPropertyChanged("TotalFuelFlowText");
                }
            }
        }

        /// <summary>
        /// Holds a string already formatted by the location data; it is not formatted here.
        /// </summary>
        public string Speed
        {
            get { return _speed; }
            set
            {
                if (value != _speed)
                {
                    _speed = value;
                    OnPropertyChanged("Speed");
                }
            }
        }
        public string CoolantUnitText
        {
            get { return _coolantUnitText; }
            set
            {
                if (value != _coolantUnitText)
                {
                    _coolantUnitText = value;
                    OnPropertyChanged("CoolantUnitText");
                }
            }
        }
        public string VoltageUnitText
        {
            get { return _voltageUnitText; }
            set
            {
                if (value != _voltageUnitText)
                {
                    _voltageUnitText = value;
                    OnPropertyChanged("VoltageUnitText");
                }
            }
        }

        public string RPMUnitText
        {
            get { return _rpmUnitText; }
            set
            {
                if (value != _rpmUnitText)
                {
                    _rpmUnitText = value;
                    OnPropertyChanged("RPMUnitText");
                }
            }

        }

        public string PressureUnitText
        {
            get { return _pressureUnitText; }
            set
            {
                if (value != _pressureUnitText)
                {
                    _pressureUnitText = value;
                    OnPropertyChanged("PressureUnitText");
                }
            }
        }

        public string VolumeUnitText
        {
            get { return _volumeUnitText; }
            set
            {
                if (value != _volumeUnitText)
                {
                    _volumeUnitText = value;
                    OnPropertyChanged("VolumeUnitText");
                }
            }
        }

        public string PositionUnitText
        {
            get { return _positionUnitText; }
            set
            {
                if (value != _positionUnitText)
                {
                    _positionUnitText = value;
                    OnPropertyChanged("PositionUnitText");
                }
            }
        }

        public string ShortDistanceUnitText
        {
            get { return _shortDistanceUnitText; }
            set
            {
                if (value != _shortDistanceUnitText)
                {
                    _shortDistanceUnitText = value;
                    OnPropertyChanged("ShortDistanceUnitText");
                }
            }
        }
        /// <summary>
        /// Unlike the unit labels above, this setter and the two below raise a change even when the
        /// value is the same.
        /// </summary>
        public string SpeedUnitsText
        {
            get { return _speedUnitsText; }
            set
            {
                _speedUnitsText = value;
                OnPropertyChanged("SpeedUnitsText");
            }
        }
        public string FuelFlowUnitsText
        {
            get { return _fuelFlowUnitsText; }
            set
            {
                _fuelFlowUnitsText = value;
                OnPropertyChanged("FuelFlowUnitsText");
            }
        }
        public string TimeUnitsText
        {
            get { return _timeUnitsText; }
            set
            {
                _timeUnitsText = value;
                OnPropertyChanged("TimeUnitsText");
            }
        }
        public ICommand AddSensorDataCommand
        {
            get { return _addSensorDataCommand; }
            set
            {
                _addSensorDataCommand = value;
                OnPropertyChanged("AddSensorDataCommand");
            }
        }

        /// <summary>
        /// The constructor assigns this once, before filling it, so it is never null after
        /// construction.
        /// </summary>
        public ObservableCollection<OptionalSensors> ActiveSensors
        {
            get { return _activeSensors; }
            set
            {
                _activeSensors = value;
                OnPropertyChanged("ActiveSensors");
            }
        }

        //Constructor
        public EngineInfoPrimaryViewModel(int pageId)
        {
            IsScrollLocked = false;

            // The four engine slots must exist before anything below touches Engine1 to Engine4,
            // including the handlers this constructor calls directly.
            StartYourEngines();

            // Created before the profile is read, so the list exists even when the profile has no
            // sensor data or the JSON fails to parse.
            ActiveSensors = new ObservableCollection<OptionalSensors>();
            _pageId = pageId;
            _faultService = DependencyService.Get<IFaultService>();
            _engineService = DependencyService.Get<IEngineService>();
            _profileService = DependencyService.Get<IProfileService>();
            // The profile's ActiveSensors string holds JSON for a list of SensorPage entries. A
            // missing profile or an empty string skips parsing entirely, leaving Title null and no
            // sensors.
            if (!string.IsNullOrEmpty(_profileService.Current?.ActiveSensors))
            {
                try
                {
                    List<SensorPage> sensorPages =
                         (List<SensorPage>)JsonConvert.DeserializeObject(_profileService.Current.ActiveSensors, typeof(List<SensorPage>));
                    // Only the first page whose PageId equals this page's id is used.
                    SensorPage matchPage = sensorPages.FirstOrDefault(x => x.PageId == _pageId);
                    if (matchPage != null)
                    {
                        foreach (OptionalSensors sensor in matchPage.ActiveSensors)
                        {
                            ActiveSensors.Add(sensor);
                        }
                        Title = matchPage.Title;
                    }
                }
                catch (Exception ex)
                {
                    // On a parse failure the raw string is logged, and construction carries on
                    // with an empty sensor list.
                    SystemLog.Instance.Error("EngineInfoPrimaryViewModel constructor failure to parse active sensor [" + _profileService.Current.ActiveSensors + "] error: " + ex.Message);
                }
            }
            // Must run before GetInitialLocation, because it sets _speedUnit, which
            // OnLocationUpdate reads.
            SetDefaultUnitOfMeasureText();
            // _nfi has to be set before InitializeActiveEngines and GetEngineData, since both
            // format decimal readings with it.
            _nfi = NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo());

            // Sets each slot's IsActive flag and _hasActiveEngines from the engine service.
            // GetEngineData below relies on those flags to choose between run hours and a dash.
            InitializeActiveEngines();
            WireUpEvents();
            // Loads run hours. When active engines were reported, OnEngineActiveEngineUpdate has
            // already done this once.
            GetEngineData();
            GetInitialLocation();

            //check fault
            OnFaultAlert(null);
            // Unsubscribing first means repeated subscribe calls do not stack a second handler for
            // the same message on this instance.
            UnsubscribeFromMessages();
            SubscribeToMessages();

            if(_engineView != null)
            {
                _engineView.Dispose();
                _engineView = null;
            }
            // The view is given this instance, and assigning View raises a View change
            // notification.
            _engineView = new EngineInfoPrimaryView(this);
            View = _engineView;
        }

        //Data Construction
        private void StartYourEngines()
        {
            // Each slot gets its engine number, 1 to 4. The reading handlers map payload position
            // i to slot i + 1.
            Engine1 = new EngineDisplayData(1);
            Engine2 = new EngineDisplayData(2);
            Engine3 = new EngineDisplayData(3);
            Engine4 = new EngineDisplayData(4);
        }

        private void InitializeActiveEngines()
        {
            // With no engine service, the null-conditional call passes null on, and that only
            // clears _hasActiveEngines.
            ActiveEngines data = _engineService?.GetCurrentActiveEngines();
            OnEngineActiveEngineUpdate(data);
        }

        /// <summary>
        /// There are three outcomes. Null clears the flag but leaves the displayed values alone. A
        /// zero count clears the flag and blanks every slot and both fuel totals. Otherwise it
        /// copies each engine's flag and reloads run hours. It also runs on every active-engines
        /// message.
        /// </summary>
        private void OnEngineActiveEngineUpdate(ActiveEngines newdata)
        {
            if (newdata == null)
            {
                _hasActiveEngines = false;
                return;
            }
            if (newdata.Count == 0)
            {
                _hasActiveEngines = false;
                ShowDisconnectedData();
                return;
            }
            _hasActiveEngines = true;
            SetActiveEngines(newdata);
            GetEngineData();
        }
        /// <summary>
        /// An engine set inactive here shows a dash in every later reading update.
        /// </summary>
        private void SetActiveEngines(ActiveEngines newData)
        {
            Engine1.IsActive = newData.Engine1;
            Engine2.IsActive = newData.Engine2;
            Engine3.IsActive = newData.Engine3;
            Engine4.IsActive = newData.Engine4;
        }

        /// <summary>
        /// Runs on a zero active-engine count and on a disconnect message. Setting the fuel values
        /// to null makes their text show a dash.
        /// </summary>
        private void ShowDisconnectedData()
        {
            Engine1.Disconnect();
            Engine2.Disconnect();
            Engine3.Disconnect();
            Engine4.Disconnect();

            //Fuel
            FuelRemaining = null;
            TotalFuelFlow = null;

        }

        /// <summary>
        /// Reads positions 0 to 3 of the service's list, but only for active slots, so the list
        /// needs an entry for each active engine. Example: an active engine with EngineRunTime
        /// 1234.56 shows "1234.6"; an inactive one shows "-".
        /// </summary>
        public void GetEngineData()
        {
            List<EngineData> data = _engineService.GetCurrentEngineData();
            Engine1.EngineHours = Engine1.IsActive ? data[0].EngineRunTime.ToString("0.0", _nfi) : "-";
            Engine2.EngineHours = Engine2.IsActive ? data[1].EngineRunTime.ToString("0.0", _nfi) : "-";
            Engine3.EngineHours = Engine3.IsActive ? data[2].EngineRunTime.ToString("0.0", _nfi) : "-";
            Engine4.EngineHours = Engine4.IsActive ? data[3].EngineRunTime.ToString("0.0", _nfi) : "-";

        }

        private void GetInitialLocation()
        {
            // If the location service is missing or has no current reading, this yields null.
            // OnLocationUpdate ignores null, so Speed stays unset until a location message
            // arrives.
            var loc = DependencyService.Get<ILocationService>()?.GetCurrentSpeedData();
            OnLocationUpdate(loc);
        }

        /// <summary>
        /// Each message goes to one handler. Engine reading messages carry the full per-engine
        /// list, the active-engines message carries the four flags, fault alerts carry the new
        /// fault, disconnects carry a status string, and location updates carry a position.
        /// </summary>
        public void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RPM_CHANGED, (sender, payload) =>
            {
                OnEngineRPMUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_TEMP_CHANGED, (sender, payload) =>
            {
                OnEngineTempUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_VOLTAGE_CHANGED, (sender, payload) =>
            {
                OnEngineVoltageUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_OIL_PRESS_CHANGED, (sender, payload) =>
            {
                OnEngineOilPressureUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_OIL_TEMP_CHANGED, (sender, payload) =>
            {
                OnEngineOilTempUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_BLOCK_PRESS_CHANGED, (sender, payload) =>
            {
                OnEngineBlockPressureUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_SEAWATER_TEMP_CHANGED, (sender, payload) =>
            {
                OnEngineSeawaterTempUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) =>
            {
                OnEngineActiveEngineUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED, (sender, payload) =>
            {
                OnEngineFuelUpdate(payload);
            });
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RUNTIME_CHANGED, (sender, payload) =>
            {
                OnEngineHoursUpdate(payload);
            });
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) =>
            {
                OnFaultAlert(arg);
            });
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                UpdateBLEStatus(arg);
            });
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) =>
            {
                OnLocationUpdate(arg);
            });
        }

        /// <summary>
        /// Must match SubscribeToMessages message for message, with the same sender and payload
        /// types, or a leftover subscription keeps calling into this instance.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RPM_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_TEMP_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_VOLTAGE_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_OIL_PRESS_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_OIL_TEMP_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_BLOCK_PRESS_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_SEAWATER_TEMP_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RUNTIME_CHANGED);
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
        }

        private void SetDefaultUnitOfMeasureText()
        {
            // The metric setting picks Celsius, meters and the metric pressure label; otherwise
            // Fahrenheit, feet and the non-metric pressure label are used.
            if (DependencyService.Get<IUserSettings>().IsMetric)
            {
                CoolantUnitText = "°C";
                ShortDistanceUnitText = "M";
                PressureUnitText = AppResources.PressureUnitsMetric;
            }
            else
            {
                CoolantUnitText = "°F";
                ShortDistanceUnitText = "FT";
                PressureUnitText = AppResources.PressureUnits;
            }
            // The fuel volume and flow labels come from FuelUnitConverters, the same class that
            // converts the fuel values, so labels and numbers use the same unit.
            VolumeUnitText = FuelUnitConverters.GetFuelUOM();
            FuelFlowUnitsText = FuelUnitConverters.GetFuelFlowUOMToUpper();
            PositionUnitText = "%";
            RPMUnitText = AppResources.RPM;
            VoltageUnitText = AppResources.VoltageUnits;
            TimeUnitsText = AppResources.HoursAbbreviation.ToUpper();
            _speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;
            // Any speed setting other than knots or KPH, MPH included, uses the MPH label.
            // OnLocationUpdate uses the same fallback, so the label and the value agree.
            switch (_speedUnit)
            {
                case SpeedUnits.KNOTS:
                    SpeedUnitsText = AppResources.KnotsAbbreviation;
                    break;
                case SpeedUnits.KPH:
                    SpeedUnitsText = "KPH";
                    break;
                case SpeedUnits.MPH:
                default:
                    SpeedUnitsText = "MPH";
                    break;
            }
        }
        /// <summary>
        /// The fault argument is never read; each call rechecks all four engines. The &amp;&amp;
        /// short-circuit skips the fault service for an inactive engine and forces its flag to
        /// false. If one check throws, the engines before it keep their new flags and the rest keep
        /// their old ones.
        /// </summary>
        private void OnFaultAlert(IFault arg)
        {
            try
            {
                Engine1.HasActiveFault = Engine1.IsActive && _faultService.CheckActiveFaultsByEngineId(1);
                Engine2.HasActiveFault = Engine2.IsActive && _faultService.CheckActiveFaultsByEngineId(2);
                Engine3.HasActiveFault = Engine3.IsActive && _faultService.CheckActiveFaultsByEngineId(3);
                Engine4.HasActiveFault = Engine4.IsActive && _faultService.CheckActiveFaultsByEngineId(4);
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error("EngineInfoPrimaryViewModel.OnFaultAlert ERROR msg: " + e.Message);
            }
        }
        private void UpdateBLEStatus(string bleStatus)
        {
            // Only the exact string "DISCONNECTED" blanks the display; any other status is
            // ignored.
            if (bleStatus == "DISCONNECTED")
            {
                ShowDisconnectedData();
            }
        }
               

        private void WireUpEvents()
        {
            // The command wraps the async navigation, so executing it starts the page push.
            AddSensorDataCommand = new Command(async () => await AddSensorDataExecuted());

        }
        /// <summary>
        /// A null position leaves the last Speed in place. The position already carries a clipped
        /// string for each unit, and the cached _speedUnit picks which one to show.
        /// </summary>
        private void OnLocationUpdate(GeoLocationPosition locdata)
        {
            if (locdata == null)
            {
                return;
            }
            switch (_speedUnit)
            {
                case SpeedUnits.KNOTS:
                    Speed = locdata.ClippedSpeedKnots;
                    break;
                case SpeedUnits.KPH:
                    Speed = locdata.ClippedSpeedKph;
                    break;
                case SpeedUnits.MPH:
                default:
                    Speed = locdata.ClippedSpeed;
                    break;
            }
        }
        /// <summary>
        /// While no engines are known to be active, each RPM message rechecks the engine service's
        /// count, so this handler can turn _hasActiveEngines back on without an active-engines
        /// message. Unlike the other reading handlers, it writes RPM without testing that flag;
        /// each slot's IsActive alone decides between number and dash.
        /// </summary>
        private void OnEngineRPMUpdate(List<EngineData> payload)
        {
            if (!_hasActiveEngines)
            {
                CheckActiveEngines();
            }

            if (payload == null || payload.Count < 1)
            {
                return;
            }
            //RPM
            {
                // Payload position i belongs to engine i + 1. Format "0" rounds to whole RPM, so
                // 2450.6 shows "2451".
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.RPM = Engine1.IsActive ? payload[i].RPM.ToString("0") : "-";
                            break;
                        case 1:
                            Engine2.RPM = Engine2.IsActive ? payload[i].RPM.ToString("0") : "-";
                            break;
                        case 2:
                            Engine3.RPM = Engine3.IsActive ? payload[i].RPM.ToString("0") : "-";
                            break;
                        case 3:
                            Engine4.RPM = Engine4.IsActive ? payload[i].RPM.ToString("0") : "-";
                            break;
                        default:
                            break;
                    }
                }

            }

        }

        /// <summary>
        /// Every engine's coolant is read from StarboardCoolantTemp and rounded to a whole degree,
        /// so 84.7 shows "85". The handler does nothing while _hasActiveEngines is false, so
        /// earlier values stay on screen.
        /// </summary>
        private void OnEngineTempUpdate(List<EngineData> payload)
        {
            if (payload == null || payload.Count < 1)
            {
                return;
            }
            //Temp
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.Temp = Engine1.IsActive ? payload[i].StarboardCoolantTemp.ToString("0") : "-";
                            break;
                        case 1:
                            Engine2.Temp = Engine2.IsActive ? payload[i].StarboardCoolantTemp.ToString("0") : "-";
                            break;
                        case 2:
                            Engine3.Temp = Engine3.IsActive ? payload[i].StarboardCoolantTemp.ToString("0") : "-";
                            break;
                        case 3:
                            Engine4.Temp = Engine4.IsActive ? payload[i].StarboardCoolantTemp.ToString("0") : "-";
                            break;
                        default:
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Voltage keeps one decimal in the device culture, so 13.86 shows "13.9". Updates are
        /// skipped while _hasActiveEngines is false.
        /// </summary>
        private void OnEngineVoltageUpdate(List<EngineData> payload)
        {
            if (payload == null || payload.Count < 1)
            {
                return;
            }
            //Voltage
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.Voltage = Engine1.IsActive ? payload[i].Voltage.ToString("0.0", _nfi) : "-";
                            break;
                        case 1:
                            Engine2.Voltage = Engine2.IsActive ? payload[i].Voltage.ToString("0.0", _nfi) : "-";
                            break;
                        case 2:
                            Engine3.Voltage = Engine3.IsActive ? payload[i].Voltage.ToString("0.0", _nfi) : "-";
                            break;
                        case 3:
                            Engine4.Voltage = Engine4.IsActive ? payload[i].Voltage.ToString("0.0", _nfi) : "-";
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Oil pressure keeps one decimal in the device culture, so 42.25 shows "42.3" or "42,3"
        /// depending on the decimal separator. Updates are skipped while no engines are known
        /// active.
        /// </summary>
        private void OnEngineOilPressureUpdate(List<EngineData> payload)
        {
            if (payload == null || payload.Count < 1)
            {
                return;
            }
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.OilPressure = Engine1.IsActive ? payload[i].OilPressure.ToString("0.0", _nfi) : "-";
                            break;
                        case 1:
                            Engine2.OilPressure = Engine2.IsActive ? payload[i].OilPressure.ToString("0.0", _nfi) : "-";
                            break;
                        case 2:
                            Engine3.OilPressure = Engine3.IsActive ? payload[i].OilPressure.ToString("0.0", _nfi) : "-";
                            break;
                        case 3:
                            Engine4.OilPressure = Engine4.IsActive ? payload[i].OilPressure.ToString("0.0", _nfi) : "-";
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Oil temperature is rounded to a whole number, so 95.4 shows "95". The handler does
        /// nothing while _hasActiveEngines is false.
        /// </summary>
        private void OnEngineOilTempUpdate(List<EngineData> payload)
        {
            if (payload == null || payload.Count < 1)
            {
                return;
            }
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.OilTemp = Engine1.IsActive ? payload[i].OilTemperature.ToString("0") : "-";
                            break;
                        case 1:
                            Engine2.OilTemp = Engine2.IsActive ? payload[i].OilTemperature.ToString("0") : "-";
                            break;
                        case 2:
                            Engine3.OilTemp = Engine3.IsActive ? payload[i].OilTemperature.ToString("0") : "-";
                            break;
                        case 3:
                            Engine4.OilTemp = Engine4.IsActive ? payload[i].OilTemperature.ToString("0") : "-";
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Block pressure is formatted like oil pressure, with one decimal in the device culture,
        /// and is gated on the same flag.
        /// </summary>
        private void OnEngineBlockPressureUpdate(List<EngineData> payload)
        {
            if (payload == null || payload.Count < 1)
            {
                return;
            }
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.BlockPressure = Engine1.IsActive ? payload[i].BlockPressure.ToString("0.0", _nfi) : "-";
                            break;
                        case 1:
                            Engine2.BlockPressure = Engine2.IsActive ? payload[i].BlockPressure.ToString("0.0", _nfi) : "-";
                            break;
                        case 2:
                            Engine3.BlockPressure = Engine3.IsActive ? payload[i].BlockPressure.ToString("0.0", _nfi) : "-";
                            break;
                        case 3:
                            Engine4.BlockPressure = Engine4.IsActive ? payload[i].BlockPressure.ToString("0.0", _nfi) : "-";
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Seawater temperature is rounded to a whole number, like the other temperatures, and
        /// updates only while engines are known active.
        /// </summary>
        private void OnEngineSeawaterTempUpdate(List<EngineData> payload)
        {
            if (payload == null || payload.Count < 1)
            {
                return;
            }
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.SeawaterTemp = Engine1.IsActive ? payload[i].SeawaterTemperature.ToString("0") : "-";
                            break;
                        case 1:
                            Engine2.SeawaterTemp = Engine2.IsActive ? payload[i].SeawaterTemperature.ToString("0") : "-";
                            break;
                        case 2:
                            Engine3.SeawaterTemp = Engine3.IsActive ? payload[i].SeawaterTemperature.ToString("0") : "-";
                            break;
                        case 3:
                            Engine4.SeawaterTemp = Engine4.IsActive ? payload[i].SeawaterTemperature.ToString("0") : "-";
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Fuel remaining comes only from the first entry, rounded to one decimal in liters, so
        /// 153.46 becomes 153.5. Total flow adds up all four entries, e.g. 10.0 + 12.5 + 0 + 0 =
        /// 22.5 liters, and is converted only when displayed. Each active engine's own flow is
        /// converted and shown with one decimal. With no active engines, both totals go to null.
        /// </summary>
        private void OnEngineFuelUpdate(List<EngineData> newdata)
        {
            double totalfuelflow = 0;
            if (newdata == null || newdata.Count < 1)
            {
                return;
            }
            //Fuel
            if (_hasActiveEngines)
            {
                FuelRemaining = Math.Round(newdata[0].FuelRemaining, 1);
                for (var i = 0; i < 4; i++)
                {
                    // The sum is taken before the IsActive test, so flow reported for an inactive
                    // engine still counts toward the total.
                    totalfuelflow += newdata[i].FuelFlowTotal;
                    switch (i)
                    {
                        case 0:
                            Engine1.FuelFlow = Engine1.IsActive ? FuelUnitConverters.ConvertLitersToDisplayDouble(newdata[i].FuelFlowTotal, 1).ToString("0.0", _nfi) : "-";
                            break;
                        case 1:
                            Engine2.FuelFlow = Engine2.IsActive ? FuelUnitConverters.ConvertLitersToDisplayDouble(newdata[i].FuelFlowTotal, 1).ToString("0.0", _nfi) : "-";
                            break;
                        case 2:
                            Engine3.FuelFlow = Engine3.IsActive ? FuelUnitConverters.ConvertLitersToDisplayDouble(newdata[i].FuelFlowTotal, 1).ToString("0.0", _nfi) : "-";
                            break;
                        case 3:
                            Engine4.FuelFlow = Engine4.IsActive ? FuelUnitConverters.ConvertLitersToDisplayDouble(newdata[i].FuelFlowTotal, 1).ToString("0.0", _nfi) : "-";
                            break;
                        default:
                            break;
                    }
                }
                // Stored in liters; TotalFuelFlowText does the unit conversion.
                TotalFuelFlow = Math.Round(totalfuelflow, 1);
            }
            else
            {
                FuelRemaining = null;
                TotalFuelFlow = null;
            }
        }
        /// <summary>
        /// Formats run hours the same way as GetEngineData, but is driven by runtime messages and
        /// does nothing while _hasActiveEngines is false.
        /// </summary>
        private void OnEngineHoursUpdate(List<EngineData> newData)
        {
            if (newData == null || newData.Count < 1)
            {
                return;
            }
            //RunTime
            if (_hasActiveEngines)
            {
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            Engine1.EngineHours = Engine1.IsActive ? newData[i].EngineRunTime.ToString("0.0", _nfi) : "-";
                            break;
                        case 1:
                            Engine2.EngineHours = Engine2.IsActive ? newData[i].EngineRunTime.ToString("0.0", _nfi) : "-";
                            break;
                        case 2:
                            Engine3.EngineHours = Engine3.IsActive ? newData[i].EngineRunTime.ToString("0.0", _nfi) : "-";
                            break;
                        case 3:
                            Engine4.EngineHours = Engine4.IsActive ? newData[i].EngineRunTime.ToString("0.0", _nfi) : "-";
                            break;
                        default:
                            break;
                    }
                }
            }
        }


        private void CheckActiveEngines()
        {
            // With no engine service, the lifted comparison against null gives false.
            _hasActiveEngines = _engineService?.ActiveEngineCount > 0;

            if (!_hasActiveEngines)
            {
                // Clears every active fault in the fault service. The per-engine HasActiveFault
                // flags change only on the next OnFaultAlert call.
                _faultService.ClearAllActiveFaults();
            }
        }
        private async Task AddSensorDataExecuted()                    
        {
            // Opens the sensor selection page for this page id without animation. Awaiting the
            // push means the command's task finishes only after navigation completes.
            await Application.Current.MainPage.Navigation.PushAsync(new EngineDataSelectionPage(_pageId), false);

        }
        /// <summary>
        /// After this returns, no subscribed message reaches this instance and the view has been
        /// disposed.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeFromMessages();

            if(_engineView != null)
            {
                _engineView.Dispose();
                _engineView = null;
            }
        }
    }
}
