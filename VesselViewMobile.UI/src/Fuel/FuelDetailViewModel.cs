/*
 * Runs the fuel detail page by turning engine fuel data, GPS updates and the current boat profile
 * into display strings for fuel remaining, fuel used, flow, economy, distance to empty and time to
 * empty. With a module connected, engine and location messages feed OnNewFuelData and
 * OnLocationUpdate. Each of those recomputes economy, then distance to empty, then time to empty,
 * because each step reads fields the one before it writes. Without a module the page runs in
 * offline view: it reads fuel and average flow from the profile and estimates economy from
 * collected speed samples. Subscriptions open when the page appears and close when it disappears,
 * except around sub-page pushes flagged by _navigatingSubPage, and running averages are saved on
 * disappearing. Commands open popups that reset fuel, fill the tank or reset averages, record fuel
 * moments and write either to the module or to the profile.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Profile;
using GenericDataAccess.Moments;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using TK.CustomMap;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.Profile;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Page whose Appearing and Disappearing events start and stop message handling; the
        /// constructor also makes this instance its binding context.
        /// </summary>
        Page _page;
        /// <summary>
        /// Raw fuel amounts and the summed flow stay in the units the Liters converters take, and
        /// are converted only when formatted for display.
        /// </summary>
        double _fuelUsedRaw = 0;
        double _fuelRemainingRaw = 0;
        double _fuelFlowTotal = 0;
        /// <summary>
        /// Running mean of positive economy samples, saved under MPG_AVG_KEY when the page
        /// disappears and read back by the next instance.
        /// </summary>
        double _mpgAverage = 0;
        double _gphAverage = 0;
        double _distanceToEmptyRaw = 0;
        double _distanceToEmptyFiltered = 0;
        double _timeToEmptyRaw = 0;
        double _timeToEmptyFiltered = 0;
        /// <summary>
        /// -1 marks that no earlier estimate exists; the filter steps in CalculateTimeToEmpty and
        /// CalculateDistanceToEmpty check for it.
        /// </summary>
        double _lastTTE = -1;
        double _lastDTE = -1;
        bool _hasActiveEngines = false;
        /// <summary>
        /// Sum and count behind _mpgAverage; the constructor may seed them with a stored average
        /// counted as one sample.
        /// </summary>
        double _mpgAverageSum = 0;
        int _mpgAverageCount = 0;
        /// <summary>
        /// Economy estimate used in offline view; CalculateDistanceToEmpty multiplies it by fuel
        /// remaining.
        /// </summary>
        double _offlineMpgAverage = 0;
        /// <summary>
        /// Holds the latest SHORT_AVG_SIZE economy samples, including non-positive ones, for the
        /// short average behind distance to empty.
        /// </summary>
        ConcurrentQueue<double> _recentMpgValues = new ConcurrentQueue<double>();
        int _gphAverageCount = 0;
        double _gphAverageSum = 0;
        ConcurrentQueue<double> _recentGphValues = new ConcurrentQueue<double>();
        const int SHORT_AVG_SIZE = 5;
        double _lastSpeed = 0;
        /// <summary>
        /// Counts consecutive CalculateMPG calls made without a location, and goes back to zero
        /// when a location arrives.
        /// </summary>
        double _countSinceLastLocation = 0;
        /// <summary>
        /// Set just before a sub-page is pushed, so the next Disappearing keeps subscriptions and
        /// the next Appearing returns without resubscribing or reloading.
        /// </summary>
        bool _navigatingSubPage = false;
        const int SPEED_AVG_SIZE = 30;
        const string MPG_AVG_KEY = "Average MPG";
        const double MPG_TO_L_PER_HUNDRED_KM = 235.214584327527; // L/100km = 235.214584327527 / MPG
        /// <summary>
        /// Non-zero speed samples in km/h, whatever the display unit; OnLocationUpdate replaces the
        /// list once it holds SPEED_AVG_SIZE entries.
        /// </summary>
        List<double> _speedPts;
        bool _isMetric;
        SpeedUnits _speedUnit;
        DistanceUnits _distanceUnit;
        VolumeUnits _volumeUnit;
        FuelEconomyUnits _fuelEconomyUnit;
        bool _offlineView;
        /// <summary>
        /// Counts location messages that carried no position; past 15, the next real position
        /// starts a fresh speed window.
        /// </summary>
        int _countSinceLastSpeed = 0;
        /// <summary>
        /// Number format of the current culture, used both to format fuel text and to parse
        /// TotalFuel back in ResetFuel and OnFillTankExecuted.
        /// </summary>
        NumberFormatInfo _nfi;
        /// <summary>
        /// Profile captured on each Appearing; ResetFuel and the offline fuel-used reset act on it.
        /// </summary>
        IBoatProfile _profile;

        /// <summary>
        /// Each bound setter raises PropertyChanged only when the new value differs, so repeated
        /// identical updates do not refresh bindings.
        /// </summary>
        public string TotalFuel { get => _totalFuel; set { if (value != _totalFuel) { _totalFuel = value; OnPropertyChanged(nameof(TotalFuel)); } } }
        public string FuelUsed { get => _fuelUsed; set { if (value != _fuelUsed) { _fuelUsed = value; OnPropertyChanged(nameof(FuelUsed)); } } }
        public string AverageGPH { get => _averageGPH; set { if (value != _averageGPH) { _averageGPH = value; OnPropertyChanged(nameof(AverageGPH)); } } }
        public string AverageMPG { get => _averageMPG; set { if (value != _averageMPG) { _averageMPG = value; OnPropertyChanged(nameof(AverageMPG)); } } }
        public string MPGCurrent { get => _mpgCurrent; set { if (value != _mpgCurrent) { _mpgCurrent = value; OnPropertyChanged(nameof(MPGCurrent)); } } }
        public string DistanceToEmpty { get => _distanceToEmpty; set { if (value != _distanceToEmpty) { _distanceToEmpty = value; OnPropertyChanged(nameof(DistanceToEmpty)); } } }
        public string TimeToEmptyHours { get => _timeToEmptyHours; set { if (value != _timeToEmptyHours) { _timeToEmptyHours = value; OnPropertyChanged(nameof(TimeToEmptyHours)); } } }
        public string TimeToEmptyMinutes { get => _timeToEmptyMinutes; set { if (value != _timeToEmptyMinutes) { _timeToEmptyMinutes = value; OnPropertyChanged(nameof(TimeToEmptyMinutes)); } } }
        public string Speed { get => _speed; set { if (value != _speed) { _speed = value; OnPropertyChanged(nameof(Speed)); } } }
        public string AverageSpeed { get => _avgSpeed; set { if (value != _avgSpeed) { _avgSpeed = value; OnPropertyChanged(nameof(AverageSpeed)); } } }
        public string FuelFlowTotal { get => _totalFuelBurn; set { if (value != _totalFuelBurn) { _totalFuelBurn = value; OnPropertyChanged(nameof(FuelFlowTotal)); } } }
        public string ShortMPGAverage { get => _shortMPGAverage; set { if (value != _shortMPGAverage) { _shortMPGAverage = value; OnPropertyChanged(nameof(ShortMPGAverage)); } } }
        public string FuelUnitText { get => _fuelUnitText; set { if (value != _fuelUnitText) { _fuelUnitText = value; OnPropertyChanged(nameof(FuelUnitText)); } } }
        public string FuelFlowText { get => _fuelFlowText; set { if (value != _fuelFlowText) { _fuelFlowText = value; OnPropertyChanged(nameof(FuelFlowText)); } } }
        public string DistanceToEmptyUnitText { get => _distanceToEmptyUnitText; set { if (value != _distanceToEmptyUnitText) { _distanceToEmptyUnitText = value; OnPropertyChanged(nameof(DistanceToEmptyUnitText)); } } }
        public string FuelEconomyUnitText { get => _fuelEconomyUnitText; set { if (value != _fuelEconomyUnitText) { _fuelEconomyUnitText = value; OnPropertyChanged(nameof(FuelEconomyUnitText)); } } }
        public int FuelEconomyUnitFontSize { get => _fuelEconomyUnitFontSize; set { if (value != _fuelEconomyUnitFontSize) { _fuelEconomyUnitFontSize = value; OnPropertyChanged(nameof(FuelEconomyUnitFontSize)); } } }
        public string SpeedUnitText { get => _speedUnitText; set { if (value != _speedUnitText) { _speedUnitText = value; OnPropertyChanged(nameof(SpeedUnitText)); } } }
        public string AvgFuelEconomyUnitText { get => _avgFuelEconomyUnitText; set { if (value != _avgFuelEconomyUnitText) { _avgFuelEconomyUnitText = value; OnPropertyChanged(nameof(AvgFuelEconomyUnitText)); } } }
        public bool OfflineView { get => _offlineView; set { if (value != _offlineView) { _offlineView = value; OnPropertyChanged(nameof(OfflineView)); } } }
        public bool FuelMismatch { get => _fuelMismatch; set { if (value != _fuelMismatch) { _fuelMismatch = value; OnPropertyChanged(nameof(FuelMismatch)); } } }
        public double FuelMismatchValue { get => _fuelMismatchValue; set { if (value != _fuelMismatchValue) { _fuelMismatchValue = value; OnPropertyChanged(nameof(FuelMismatchValue)); } } }
        public bool ForeignLocale { get => _foreignLocale; set { if (value != _foreignLocale) { _foreignLocale = value; OnPropertyChanged(nameof(ForeignLocale)); } } }

        /// <summary>
        /// Binds the page, captures unit settings, picks offline or online mode, wires commands and
        /// page events, seeds the economy average and sets unit labels; data loading waits for the
        /// page's Appearing event.
        /// </summary>
        public FuelDetailViewModel(Page page, bool fuelMismatch = false, double fuelMismatchValue = 0)
        {
            _page = page;
            page.BindingContext = this;
            _nfi = NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo());

            IUserSettings userSettings = DependencyService.Get<IUserSettings>();
            _isMetric = userSettings.IsMetric;
            _speedUnit = userSettings.SpeedUnitsSelection;
            _distanceUnit = userSettings.DistanceUnitsSelection;
            _volumeUnit = userSettings.VolumeUnitsSelection;
            _fuelEconomyUnit = userSettings.FuelEconomyUnitsSelection;
            _speedPts = new List<double>();

            // Offline mode is decided once here from the module connection; later it is cleared by
            // fuel data from active engines or when the page disappears.
            if (!DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                OfflineView = true;
            }
            else
            {
                OfflineView = false;
            }

            WireUpEvents();

            FuelMismatch = fuelMismatch;
            FuelMismatchValue = fuelMismatchValue;

            // A stored average seeds the running mean as one sample: with a stored 3.2 the sum is
            // 3.2 and the count is 1, so a next sample of 4.0 gives (3.2 + 4.0) / 2 = 3.6.
            var value = DependencyService.Get<IRepositoryHelper>().GetProperty(MPG_AVG_KEY);
            if (value != null)
            {
                _mpgAverageCount = 1;
                // The value is written with the invariant culture on disappearing, so it is read
                // the same way; if parsing fails the sum becomes 0 while the count stays 1.
                if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out _mpgAverageSum))
                    _mpgAverageSum = 0;
            }

            switch (_speedUnit)
            {
                case SpeedUnits.Knots:
                    SpeedUnitText = "kn";
                    break;
                case SpeedUnits.KilometersPerHour:
                    SpeedUnitText = "kph";
                    break;
                default:
                    SpeedUnitText = "mph";
                    break;
            }

            // Current and average economy labels share one unit string.
            AvgFuelEconomyUnitText = FuelEconomyUnitText = FuelUnitConverters.GetFuelEconomyUOM();
            DistanceToEmptyUnitText = FuelUnitConverters.GetDistanceToEmptyUOM();
            FuelFlowText = FuelUnitConverters.GetFuelFlowUOM();
            FuelUnitText = FuelUnitConverters.GetFuelUOM();

            // The Kms_L and MPG economy units get the smaller label font; all other units use 20.
            FuelEconomyUnitFontSize = _fuelEconomyUnit == FuelEconomyUnits.Kms_L || _fuelEconomyUnit == FuelEconomyUnits.MPG ? 12 : 20;

            SetLocale();
        }

        /// <summary>
        /// Every async command just awaits its handler method; the page event handlers attached
        /// here drive subscription and data loading.
        /// </summary>
        void WireUpEvents()
        {
            FuelAdjustCommand = new Command(async () =>
            {
               await FuelAdjustExecuted();
            });
            FuelUsedCommand = new Command(async () =>
            {
               await OnFuelUsedCommandExecute();
            });
            FuelResetTotalCommand = new Command(async () =>
            {
               await OnFuelResetTotalExecuted();
            });
            FuelCalculationsCommand = new Command(async () =>
            {
               await OnFuelCalculationsCommandExecuted();
            });
            ResetAveragesCommand = new Command(() => OnResetAveragesCommandExecuted());
            FuelMismatchTapCommand = new Command(async () =>
            {
               await OnFuelMismatchTapExecuted();
            });
            FuelMismatchAcknowledgedCommand = new Command(async () =>
            {
               await OnFuelMismatchAcknowledgedExecuted();
            });
            FillTankCommand = new Command(async () => 
            {
               await OnFillTankExecuted();
            });

            _page.Appearing += Page_Appearing;
            _page.Disappearing += Page_Disappearing;
        }

        /// <summary>
        /// Concatenates lowercased language and culture, so only "en" with "us" clears
        /// ForeignLocale; a null part adds nothing to the string, which then cannot equal "enus".
        /// </summary>
        void SetLocale()
        {
            var langcult = DependencyService.Get<ILocalize>().GetLanguageAndCulture();
            var language = langcult.Item1?.ToLower();
            var culture = langcult.Item2?.ToLower();
            if (language + culture == "enus")
                ForeignLocale = false;
            else
                ForeignLocale = true;
        }

        /// <summary>
        /// Skipped while a sub-page is being pushed, so subscriptions and averages survive the
        /// round trip.
        /// </summary>
        private void Page_Disappearing(object sender, EventArgs e)
        {
            if (!_navigatingSubPage)
            {
                OfflineView = false;
                UnsubscribeFromMessages();
                // A zero average means no samples or a reset, so stored values are not overwritten
                // with zero.
                if (_mpgAverage != 0)
                    DependencyService.Get<IRepositoryHelper>().SetProperty(MPG_AVG_KEY, _mpgAverage.ToString(CultureInfo.InvariantCulture));
                if (_gphAverage != 0)
                    DependencyService.Get<IProfileService>().Current.SetAverageFuelFlow(_gphAverage);
            }
        }

        /// <summary>
        /// Returning from a sub-page only clears the flag, keeping the subscriptions and values
        /// that were never torn down.
        /// </summary>
        void Page_Appearing(object sender, EventArgs e)
        {
            if (_navigatingSubPage)
            {
                _navigatingSubPage = false;
                return;
            }

            SubscribeToMessages();
            if (OfflineView)
            {
                // Offline values come from the profile on the main thread; CalculateOfflineMPG
                // must run before distance to empty, which reads _offlineMpgAverage, and that must
                // run before time to empty, which reads the filtered distance.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var profile = DependencyService.Get<IProfileService>().Current;
                    _profile = profile;
                    if (profile == null)
                        return;

                    MPGCurrent = "-";
                    FuelFlowTotal = "-";
                    _fuelRemainingRaw = profile.FuelRemaining;
                    TotalFuel = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelRemainingRaw).ToString(_nfi);  
                    FuelUsed = FuelUnitConverters.ConvertLitersToDisplayDouble(profile.FuelUsed).ToString(_nfi);
                    AverageGPH = FuelUnitConverters.ConvertLitersToDisplayDouble(profile.AverageFuelFlow).ToString("0.0", _nfi);
                    CalculateOfflineMPG();
                    CalculateDistanceToEmpty();
                    CalculateTimeToEmpty();
                });

                return;
            }

            // Active engines are checked before the snapshot is processed, because OnNewFuelData
            // chooses between real values and dashes using _hasActiveEngines.
            IEngineService engine = DependencyService.Get<IEngineService>();
            _profile = DependencyService.Get<IProfileService>().Current;
            CheckActiveEngines(engine);
            GetCurrentEngineData(engine);
        }

        // Check current state of engines
        void CheckActiveEngines(IEngineService engine) => _hasActiveEngines = engine != null ? engine.ActiveEngineCount > 0 : false;

        // Make sure we have something to start with
        void GetCurrentEngineData(IEngineService engine)
        {
           // Pulls a snapshot so the page shows values before the first fuel-changed message
           // arrives.
           List<EngineData> data = engine.GetCurrentEngineData();
           OnNewFuelData(data);
        }


        /// <summary>
        /// Subscriptions are keyed by this instance and by sender and argument types;
        /// UnsubscribeFromMessages must use the same type pairs to remove them.
        /// </summary>
        void SubscribeToMessages()
        {
            // The offline-adjusted subscription only receives messages sent by a
            // FuelAdjustmentModalViewModel, not the ones this class sends itself.
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED, (sender, payload) => OnNewFuelData(payload));
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) => OnLocationUpdate(arg));
            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) => OnEngineActiveEngineUpdate(payload));
            MessagingCenter.Subscribe<FuelAdjustmentModalViewModel, string>(this, BLEConstants.ENGINE_DATA_OFFLINE_FUEL_ADJUSTED, (sender, arg) => OnNewOfflineFuelData(arg));
        }

        void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED);
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<FuelAdjustmentModalViewModel, string>(this, BLEConstants.ENGINE_DATA_OFFLINE_FUEL_ADJUSTED);
        }

        /// <summary>
        /// A null update only clears the active flag and leaves the display alone; an empty set
        /// shows dashes; any engines restore the computed values.
        /// </summary>
        void OnEngineActiveEngineUpdate(ActiveEngines newdata)
        {
            if (newdata == null)
            {
                _hasActiveEngines = false;
            }
            else if (newdata.Count == 0)
            {
                _hasActiveEngines = false;
                ShowDisconnectedData(true);
            }
            else
            {
                _hasActiveEngines = true;
                ShowDisconnectedData(false);
            }
        }

        /// <summary>
        /// With show true every figure becomes a dash; with false, averages and distance are
        /// redrawn from stored raw values, while time to empty, current economy and short average
        /// show zero until the next calculation.
        /// </summary>
        void ShowDisconnectedData(bool show)
        {
            if (show)
            {
                // The custom format "-" has no digit placeholders, so no digits of the fuel figure
                // appear.
                TotalFuel = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelRemainingRaw).ToString("-");
                FuelUsed = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelUsedRaw).ToString("-");
                AverageMPG = "-";
                DistanceToEmpty = "-";
                TimeToEmptyHours = "-";
                TimeToEmptyMinutes = "-";
                FuelFlowTotal = "-";
                MPGCurrent = "-";
                ShortMPGAverage = "-";
                return;
            }
            // Non-finite averages, such as from a division by zero flow, show as a dash rather
            // than as text for infinity or NaN.
            if (double.IsInfinity(_mpgAverage) || double.IsNaN(_mpgAverage))
                AverageMPG = "-";
            else
                AverageMPG = FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(_mpgAverage).ToString("0.0", _nfi);
            if (double.IsInfinity(_distanceToEmptyRaw) || double.IsNaN(_distanceToEmptyRaw))
                DistanceToEmpty = "-";
            else
                DistanceToEmpty = FuelUnitConverters.ConvertDTEToDisplayUOM(_distanceToEmptyRaw).ToString("0.0", _nfi);
            TimeToEmptyHours = "0";
            TimeToEmptyMinutes = "0";
            FuelFlowTotal = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelFlowTotal).ToString("0.0", _nfi);
            MPGCurrent = "0";
            ShortMPGAverage = "0";
        }

        /// <summary>
        /// Applies an offline fuel change: the text "Reset" zeroes fuel remaining, and any other
        /// text is parsed as the new remaining amount.
        /// </summary>
        void OnNewOfflineFuelData(string fuel)
        {
            if (fuel == "Reset")
            {
                TotalFuel = "0";
                _fuelRemainingRaw = 0;
            }
            else
            {
                double val = 0;
                // Parsed with the current culture, matching the plain ToString the senders use; on
                // failure the previous remaining amount stays and its text is refreshed.
                if (double.TryParse(fuel, out val))
                {
                    _fuelRemainingRaw = val;
                }
                TotalFuel = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelRemainingRaw).ToString(_nfi);
            }
            // Fuel remaining feeds both estimates, so they are recomputed at once.
            CalculateDistanceToEmpty();
            CalculateTimeToEmpty();
        }

        /// <summary>
        /// Handles a fuel-changed snapshot from the engine service or from the initial pull; a null
        /// list is ignored entirely.
        /// </summary>
        void OnNewFuelData(List<EngineData> newdata)
        {
            if (newdata == null)
                return;

            if (_hasActiveEngines)
            {
                // Fuel remaining comes from the first entry only, while fuel used and flow are
                // summed over all entries.
                EngineData data = newdata[0];
                _fuelUsedRaw = SumFuelUsed(newdata);
                _fuelRemainingRaw = data.FuelRemaining;
                // SumFuelFlowTotal also adds a sample to the flow average through CalculateGPH, so
                // each snapshot with active engines counts once there.
                _fuelFlowTotal = SumFuelFlowTotal(newdata);

                TotalFuel = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelRemainingRaw).ToString(_nfi);
                FuelUsed = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelUsedRaw).ToString(_nfi);
                FuelFlowTotal = FuelUnitConverters.ConvertLitersToDisplayDouble(_fuelFlowTotal).ToString("0.0", _nfi);
                // Live engine data ends offline view, which sends the later calculations down
                // their online branches.
                if (OfflineView)
                    OfflineView = false;
            }
            else
            {
                // Without active engines the "-" format hides the kept raw values behind dashes.
                TotalFuel = _fuelRemainingRaw.ToString("-");
                FuelUsed = _fuelUsedRaw.ToString("-");
            }

            // Runs without a location, so CalculateMPG pairs the last known speed with the new
            // flow.
            CalculateMPG();
            CalculateDistanceToEmpty();
            CalculateTimeToEmpty();
        }

        /// <summary>
        /// Adds each engine's trip fuel, skipping zero or negative readings: 12.5 and -1 give 12.5.
        /// </summary>
        double SumFuelUsed(List<EngineData> newdata)
        {
            double fuelUsed = 0;
            foreach (EngineData data in newdata)
            {
                double val = data.FuelBurnedTripA;
                if (val <= 0)
                    continue;
                fuelUsed += val;
            }
            return fuelUsed;
        }

        /// <summary>
        /// Adds each engine's flow, skipping non-positive readings: 20.0, 0 and 15.5 give 35.5,
        /// which also goes to CalculateGPH.
        /// </summary>
        double SumFuelFlowTotal(List<EngineData> newData)
        {
            double total = 0;
            foreach (EngineData data in newData)
            {
                double val = data.FuelFlowTotal;
                if (val <= 0)
                    continue;
                total += val;
            }
            CalculateGPH(total);
            return total;
        }

        /// <summary>
        /// Updates speed text, collects speed samples and recomputes economy, distance and time to
        /// empty for each position message.
        /// </summary>
        void OnLocationUpdate(GeoLocationPosition locdata)
        {
            if (locdata == null)
            {
                _countSinceLastSpeed++;
                return;
            }

            // The speed window restarts after SPEED_AVG_SIZE samples, or when more than 15 empty
            // messages came in since the last restart.
            if (_speedPts.Count >= SPEED_AVG_SIZE || _countSinceLastSpeed > 15)
            {
                _countSinceLastSpeed = 0;
                _speedPts = new List<double>();
            }

            switch (_speedUnit)
            {
                case SpeedUnits.Knots:
                    Speed = locdata.ClippedSpeedKnots;
                    AverageSpeed = locdata.AvgSpeedKnots.ToString("0.0", _nfi);
                    break;
                case SpeedUnits.KilometersPerHour:
                    Speed = locdata.ClippedSpeedKph;
                    AverageSpeed = locdata.AvgSpeedKph.ToString("0.0", _nfi);
                    break;
                default:
                    Speed = locdata.ClippedSpeed;
                    AverageSpeed = locdata.AvgSpeed.ToString("0.0", _nfi);
                    break;
            }

            // Only moving samples are kept, so stops do not pull the average speed to zero; the
            // stored value is always in km/h.
            if (locdata.Speed != 0)
                _speedPts.Add(locdata.SpeedKph);

            if (OfflineView)
                CalculateOfflineMPG();
            else
                CalculateMPG(locdata);
            // Runs after the economy step, whose results it reads.
            CalculateDistanceToEmpty();
            CalculateTimeToEmpty();
        }

        /// <summary>
        /// Estimates offline economy as average sampled speed over the profile's average flow: 30
        /// km/h over 12 gives 2.5, passed to the km-per-liter converter for display.
        /// </summary>
        void CalculateOfflineMPG()
        {
            var profile = DependencyService.Get<IProfileService>().Current;
            if (profile == null)
                return;

            double avgSpeed = 0;
            if (_speedPts.Any())
                avgSpeed = _speedPts.Average();

            // Without speed samples or a flow figure the estimate falls back to _mpgAverageSum,
            // which right after construction holds the stored average as its single sample.
            if (avgSpeed == 0 || profile.AverageFuelFlow == 0)
                _offlineMpgAverage = _mpgAverageSum;
            else
                _offlineMpgAverage = avgSpeed / profile.AverageFuelFlow;

            if (double.IsInfinity(_offlineMpgAverage) || double.IsNaN(_offlineMpgAverage))
                AverageMPG = "-";
            else
                AverageMPG = FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(_offlineMpgAverage).ToString("0.0", _nfi);
            // Offline view has no separate short window, so the short average mirrors the overall
            // one.
            ShortMPGAverage = AverageMPG;
        }

        /// <summary>
        /// Called with a location from position messages and without one from fuel messages; the
        /// ratio of speed to total flow becomes the current economy sample.
        /// </summary>
        void CalculateMPG(GeoLocationPosition locdata = null)
        {
            double vesselSpeed;
            if (locdata == null)
            {
                vesselSpeed = _lastSpeed;
                _countSinceLastLocation += 1;
            }
            else
            {
                vesselSpeed = locdata.SpeedKph;
                _countSinceLastLocation = 0;
            }

            if (_countSinceLastLocation >= 10)
                _lastSpeed = 0;

            // A zero flow total gives infinity for a moving vessel and NaN when speed is also
            // zero; the checks below show both as dashes.
            var mpg = vesselSpeed / _fuelFlowTotal;

            // Add to average if valid
            if (mpg > 0)
            {
                // Running mean: with a sum of 6.0 over 2 samples, a new 3.0 gives 9.0 / 3 = 3.0.
                _mpgAverageCount++;
                _mpgAverageSum += mpg;
                _mpgAverage = _mpgAverageSum / _mpgAverageCount;
            }

            var avg = _mpgAverage;

            // Enqueue first, then drop the oldest once the count passes SHORT_AVG_SIZE, so at most
            // five samples remain.
            _recentMpgValues.Enqueue(mpg);

            if (_recentMpgValues.Count > SHORT_AVG_SIZE)
            {
                double oldestMpg;
                _recentMpgValues.TryDequeue(out oldestMpg);
            }

            // Without active engines the average shows a dash even when it is finite.
            if (double.IsInfinity(avg) || double.IsNaN(avg))
                AverageMPG = "-";
            else
                AverageMPG = _hasActiveEngines ? FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(avg).ToString("0.0", _nfi) : "-";
            
            if (double.IsInfinity(mpg) || double.IsNaN(mpg))
            {
                MPGCurrent = "-";
            }
            else
            {
                // A zero or negative sample leaves the previously shown current economy in place.
                if (mpg > 0)
                {
                    MPGCurrent = FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(mpg).ToString("0.0", _nfi);
                }
            }
        }

        /// <summary>
        /// Keeps a running mean of positive flow totals, and the same five-entry window of all
        /// totals, then shows the mean in fuel units when engines are active.
        /// </summary>
        void CalculateGPH(double fuelFlowTotal)
        {
            if (fuelFlowTotal > 0)
            {
                _gphAverageCount++;
                _gphAverageSum += fuelFlowTotal;
                _gphAverage = _gphAverageSum / _gphAverageCount;
            }

            var average = _gphAverage;
            _recentGphValues.Enqueue(fuelFlowTotal);

            if (_recentGphValues.Count > SHORT_AVG_SIZE)
            {
                double oldestGph;
                _recentGphValues.TryDequeue(out oldestGph);
            }

            // Non-finite means show a dash; finite ones are hidden behind a dash while no engines
            // are active.
            if (double.IsInfinity(average) || double.IsNaN(average))
                AverageGPH = "-";
            else
                AverageGPH = _hasActiveEngines ? FuelUnitConverters.ConvertLitersToDisplayDouble(average).ToString("0.0", _nfi) : "-";
        }

        /// <summary>
        /// Inverts km per liter into liters per 100 km: 10 km/L gives 100 / 10 = 10.
        /// </summary>
        double KmPerLiterToLiterPerHundredKm(double kmPerLiter)
        {
            return 100 / kmPerLiter;
        }

        /// <summary>
        /// Multiplies an economy figure by fuel remaining, passes the product through the filter
        /// step and shows it; any exception is logged, and the display keeps its previous text.
        /// </summary>
        void CalculateDistanceToEmpty()
        {
            try
            {
                if (OfflineView)
                {
                    // Offline example: an estimate of 2.5 rounded to 3 places times 80 remaining
                    // gives 200.
                    _distanceToEmptyRaw = Math.Round(_offlineMpgAverage, 3) * _fuelRemainingRaw;
                }
                else
                {
                    // Averages only the positive window samples: [2.0, 0, 3.0] gives 2.5, while a
                    // window with none gives 0 / 0 = NaN, shown as a dash.
                    List<double> validValues = _recentMpgValues.Where(v => v > 0).ToList();
                    double shortAverage = validValues.Sum() / validValues.Count();
                    if (double.IsInfinity(shortAverage) || double.IsNaN(shortAverage))
                        ShortMPGAverage = "-";
                    else
                        ShortMPGAverage = FuelUnitConverters.ConvertKmPerLitersToDisplayUOM(shortAverage).ToString("0.0", _nfi);

                    // Rounding to three places keeps tiny fluctuations of the short average out of
                    // the product: 2.5 × 80 = 200.
                    _distanceToEmptyRaw = Math.Round(shortAverage, 3) * _fuelRemainingRaw;
                }
                const double filterAmount = 1;
                // The first value (last = -1) is taken as is; with filterAmount at 1 later values
                // also equal the raw one, since 200 + 1 × (250 - 200) = 250.
                _distanceToEmptyFiltered = _lastDTE + (_lastDTE == -1 ? 1 : filterAmount) * (_distanceToEmptyRaw - _lastDTE);
                _lastDTE = _distanceToEmptyRaw;

                if (double.IsInfinity(_distanceToEmptyFiltered) || double.IsNaN(_distanceToEmptyFiltered))
                    DistanceToEmpty = "-";
                else
                    DistanceToEmpty = _hasActiveEngines || OfflineView ? FuelUnitConverters.ConvertDTEToDisplayUOM(_distanceToEmptyFiltered).ToString("0.0", _nfi) : "-";
            }
            catch(Exception e)
            {
                SystemLog.Instance.Error("FuelDetailViewModel.CalculateDistanceToEmpty msg: " + e.Message);
            }
        }

        /// <summary>
        /// Derives hours and minutes to empty; online from remaining fuel over total flow, offline
        /// from filtered distance over average sampled speed.
        /// </summary>
        void CalculateTimeToEmpty()
        {
            int hours = 0;
            int minutes = 0;
            bool error = false;

            if (OfflineView)
            {
                double avgSpeed = 0;
                if (_speedPts.Any())
                    avgSpeed = _speedPts.Average();

                // The check on the DistanceToEmpty text keeps a dashed distance out; when skipped,
                // the previous raw time is reused.
                if (avgSpeed != 0 && DistanceToEmpty != "-")
                    _timeToEmptyRaw = _distanceToEmptyFiltered / avgSpeed;
            }
            else if (_fuelFlowTotal > 0)
                _timeToEmptyRaw = _fuelRemainingRaw / _fuelFlowTotal;
            else
                error = true;

            if (!error)
            {
                const double filterAmount = 1;
                // Same filter as for distance: the first value is taken as is, and with
                // filterAmount at 1 every later value equals the raw one.
                _timeToEmptyFiltered = _lastTTE + (_lastTTE == -1 ? 1 : filterAmount) * (_timeToEmptyRaw - _lastTTE);
                _lastTTE = _timeToEmptyRaw;
                // 2.5 hours becomes 2 whole hours and 30 minutes; TotalHours is truncated, so days
                // roll into the hour count.
                TimeSpan ts = TimeSpan.FromHours(_timeToEmptyFiltered);
                hours = (int)ts.TotalHours;
                minutes = ts.Minutes;
            }

            // Figures are shown only in offline view or with active engines, and only when no
            // error occurred.
            if (OfflineView || _hasActiveEngines)
            {
                if (!error)
                {
                    TimeToEmptyHours = hours.ToString();
                    TimeToEmptyMinutes = minutes.ToString();
                    return;
                }
            }
            // TTE might've been bad, so go back to dashes
            TimeToEmptyHours = "-";
            TimeToEmptyMinutes = "-";
        }

        #region Commands


        /// <summary>
        /// Command properties are assigned once in WireUpEvents; setters raise PropertyChanged so
        /// bindings pick them up.
        /// </summary>
        public ICommand FuelAdjustCommand
        {
            get => _fuelAdjustCommand;
            set
            {
                _fuelAdjustCommand = value;
                OnPropertyChanged(nameof(FuelAdjustCommand));
            }
        }
        /// <summary>
        /// Opens the fuel adjustment popup only with active engines or in offline view, passing the
        /// mode so the popup can adjust offline fuel.
        /// </summary>
        async Task FuelAdjustExecuted()
        {
            // Ignores the tap while the tap lock is held by another tap.
            if (!this.AcquireTapLock())
                return;

            try
            {
                if (_hasActiveEngines || _offlineView)
                    await PopupNavigation.Instance.PushAsync(new FuelAdjustmentModalPage(_offlineView));
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("FuelDetailViewModel.FuelAdjustExecuted(): errorMSG:" + ex.Message);
            }

            // Released after the catch, so a failed push does not leave the lock held.
            this.ReleaseTapLock();
        }

        public ICommand FuelUsedCommand
        {
            get => _fuelUsedCommand;
            set
            {
                _fuelUsedCommand = value;
                OnPropertyChanged(nameof(FuelUsedCommand));
            }
        }
        /// <summary>
        /// Asks for confirmation, then resets fuel used either on the profile (offline) or through
        /// a module command.
        /// </summary>
        async Task OnFuelUsedCommandExecute()
        {
            if (!this.AcquireTapLock())
                return;

            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.FuelUsed, AppResources.ResetFuelUsed + "?", AppResources.Yes, async () =>
            {
                if (OfflineView)
                {
                    // Offline, the profile is zeroed and flagged as having a pending reset, and
                    // the text is updated directly.
                    _profile.SetFuelUsed(0);
                    _profile.SetFuelUsedResetPending(true);
                    FuelUsed = "0";
                }
                else
                {
                    DependencyService.Get<IModuleService>().ExecuteModuleCommand(ModuleCommands.UTIL_USER_COMMAND, 15, 1);
                }
                MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Fuel Used Reset" } });

            }, AppResources.No), true);

            // Released once the popup is pushed; the reset itself runs later from the confirm
            // callback.
            this.ReleaseTapLock();
        }

        public ICommand FuelResetTotalCommand
        {
            get => _fuelResetTotalCommand;
            set
            {
                _fuelResetTotalCommand = value;
                OnPropertyChanged(nameof(FuelResetTotalCommand));
            }
        }
        /// <summary>
        /// Confirms with the user, then zeroes the fuel on board through ResetFuel.
        /// </summary>
        async Task OnFuelResetTotalExecuted()
        {
            if (this.AcquireTapLock())
            {
                try
                {
                    var msg = AppResources.FuelDialogResettingOnboardAndRemaining;
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ResetFuel, msg, AppResources.Yes, async () =>
                    {
                        ResetFuel();

                        MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Fuel Reset" } });

                    }, AppResources.No), true);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("FuelAdjustmentModalViewModel.OnResetFuelCommandExecute Error: " + ex.Message);
                }

                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Records a fuel moment that removes all current fuel, then zeroes fuel on the module or,
        /// offline, on the profile and in this view.
        /// </summary>
        void ResetFuel()
        {
            try
            {
                // _profile is captured on Appearing; without a profile nothing is recorded.
                if (_profile == null)
                    return;

                double totalFuelLiters;
                // TotalFuel holds display text in display units formatted with _nfi, so it is
                // parsed back with _nfi and converted to liters below.
                if (!double.TryParse(TotalFuel, NumberStyles.Any, _nfi, out totalFuelLiters))
                {
                    SystemLog.Instance.Error("FuelDetailViewModel.ResetFuel Error: Unable to parse TotalFuel " + TotalFuel);
                    try
                    {
                        // Repeats the parse with Parse only to capture the exception and the
                        // offending text in the crash report.
                        double.Parse(TotalFuel, NumberStyles.Any, _nfi);
                    }
                    catch(Exception ec)
                    {
                        Crashes.TrackError(ec, new Dictionary<string, string> {
                            { "TotalFuel", TotalFuel },
                        });
                    }
                    return;
                }

                double totalFuelLitersConverted = FuelUnitConverters.ConvertDisplayDoubleToLiters(totalFuelLiters);
                var loc = DependencyService.Get<ILocationService>();
                Position position = loc.GetCurrentPosition();
                // The moment stores the current amount and a delta of minus that amount, such as
                // 80 and -80, tied to the profile and cloud user.
                var moment = DependencyService.Get<IDataObjectFactory>().CreateFuelMoment(DateTime.Now, "", position.Latitude, position.Longitude, _profile.Id, totalFuelLitersConverted, totalFuelLitersConverted * -1, DependencyService.Get<ICloudService>().UserId, DateTime.UtcNow.Ticks);
                moment.Save();
                moment.SetCloudBoatProfileId(_profile.CloudId);
                MessagingCenter.Send(this, "new moment", (IMoment)moment);

                // With a module connected only the module is written; the page updates when the
                // module reports new fuel data.
                decimal val = Convert.ToDecimal(0);
                if (DependencyService.Get<IBLEService>().IsModuleConnected)
                {
                    DependencyService.Get<IEngineService>().WriteToFuelOnBoard(val);
                    MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Fuel Updated" } });
                }
                else
                {
                    // Offline, the profile fields are zeroed and flagged as changed offline.
                    _profile.SetFuelOnboard(0);
                    _profile.SetFuelRemaining(0);
                    _profile.SetOfflineFuel(0);
                    _profile.SetOfflineFuelAdded(true);
                    // The broadcast carries this class as sender, so this instance's own
                    // subscription, typed to the adjustment modal, does not receive it; the next
                    // line applies the reset locally.
                    MessagingCenter.Send(this, BLEConstants.ENGINE_DATA_OFFLINE_FUEL_ADJUSTED, "Reset");
                    OnNewOfflineFuelData("Reset");

                    MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Offline Fuel Reset" } });
                }
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error("FuelDetailViewModel.ResetFuel Error: " + e.Message);
            }
        }

        public ICommand FuelCalculationsCommand
        {
            get => _fuelCalculationsCommand;
            set
            {
                _fuelCalculationsCommand = value;
                OnPropertyChanged(nameof(FuelCalculationsCommand));
            }
        }
        /// <summary>
        /// Sets _navigatingSubPage before pushing, so the page's Disappearing and Appearing leave
        /// subscriptions and values intact.
        /// </summary>
        async Task OnFuelCalculationsCommandExecuted()
        {
            if (this.AcquireTapLock())
            {
                _navigatingSubPage = true;
                await Application.Current.MainPage.Navigation.PushAsync(new FuelCalculationsPage(this));
                this.ReleaseTapLock();
            }
        }

        public ICommand ResetAveragesCommand
        {
            get => _resetAveragesCommand;
            set
            {
                _resetAveragesCommand = value;
                OnPropertyChanged(nameof(ResetAveragesCommand));
            }
        }
        /// <summary>
        /// Clears every running mean, short window and speed sample, along with the location
        /// service's average speed; the windows are replaced with new empty collections rather than
        /// drained.
        /// </summary>
        void OnResetAveragesCommandExecuted()
        {
            AverageMPG = "0";
            AverageSpeed = 0.ToString("0.0", _nfi);
            ShortMPGAverage = "0";

            _mpgAverage = 0;
            _mpgAverageCount = 0;
            _mpgAverageSum = 0;
            _gphAverage = 0;
            _gphAverageCount = 0;
            _gphAverageSum = 0;
            _recentMpgValues = new ConcurrentQueue<double>();
            _recentGphValues = new ConcurrentQueue<double>();
            _speedPts = new List<double>();

            DependencyService.Get<ILocationService>().ResetAverageSpeed();

            MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Fuel Calculations Averages Reset" } });
        }

        public ICommand FuelMismatchTapCommand
        {
            get => _fuelMismatchTapCommand;
            set
            {
                _fuelMismatchTapCommand = value;
                OnPropertyChanged(nameof(FuelMismatchTapCommand));
            }
        }
        /// <summary>
        /// Opens the mismatch popup, which receives this view model.
        /// </summary>
        async Task OnFuelMismatchTapExecuted()
        {
            if (this.AcquireTapLock())
            {
                await PopupNavigation.Instance.PushAsync(new FuelMismatchModalPage(this), true);
                this.ReleaseTapLock();
            }
        }

        public ICommand FuelMismatchAcknowledgedCommand
        {
            get => _fuelMismatchAcknowledgedCommand;
            set
            {
                _fuelMismatchAcknowledgedCommand = value;
                OnPropertyChanged(nameof(FuelMismatchAcknowledgedCommand));
            }
        }
        /// <summary>
        /// Clearing FuelMismatch hides the mismatch state before the popup is closed.
        /// </summary>
        async Task OnFuelMismatchAcknowledgedExecuted()
        {
            FuelMismatch = false;
            // Due to popup navigation state, check if PopupNavigation has any pages in it before popping
            if (PopupNavigation.Instance.PopupStack.Any())
                await PopupNavigation.Instance.PopAsync();
        }

        bool _fuelMismatch;
        double _fuelMismatchValue;
        bool _foreignLocale;
        ICommand _fuelAdjustCommand;
        ICommand _fuelUsedCommand;
        ICommand _fuelResetTotalCommand;
        ICommand _fuelCalculationsCommand;
        ICommand _resetAveragesCommand;
        ICommand _fuelMismatchTapCommand;
        ICommand _fuelMismatchAcknowledgedCommand;

        /// <summary>
        /// Display strings start at "0", and speed at "-", until the first data arrives.
        /// </summary>
        string _totalFuel = "0";
        string _fuelUsed = "0";
        string _averageGPH = "0";
        string _averageMPG = "0";
        string _mpgCurrent = "0";
        string _distanceToEmpty = "0";
        string _timeToEmptyHours = "0";
        string _timeToEmptyMinutes = "0";
        string _speed = "-";
        string _avgSpeed = "0";
        string _totalFuelBurn = "0";
        string _shortMPGAverage = "0";
        string _fuelUnitText;
        string _fuelFlowText;
        string _distanceToEmptyUnitText;
        string _fuelEconomyUnitText;
        int _fuelEconomyUnitFontSize;
        string _speedUnitText;
        string _avgFuelEconomyUnitText;
        ICommand _fillTankCommand;

        public ICommand FillTankCommand
        {
            get => _fillTankCommand;
            set
            {
                _fillTankCommand = value;
                OnPropertyChanged(nameof(FillTankCommand));
            }
        }

        /// <summary>
        /// Either records filling the tank to its configured capacity or, when no capacity is set,
        /// offers to open the boat profile page.
        /// </summary>
        async Task OnFillTankExecuted()
        {
            var profile = DependencyService.Get<IProfileService>().Current;
            if (profile == null) return;

            if (profile.FuelTankCapacity > 0)
            {
                double totalFuelLiters;
                // Same parse as in ResetFuel: display text read back with _nfi, with failures
                // logged and reported before returning.
                if (!double.TryParse(TotalFuel, NumberStyles.Any, _nfi, out totalFuelLiters))
                {
                    SystemLog.Instance.Error("FuelDetailViewModel.OnFillTankExecuted Error: Unable to parse TotalFuel " + TotalFuel);
                    try
                    {
                        double.Parse(TotalFuel, NumberStyles.Any, _nfi);
                    }
                    catch (Exception ec)
                    {
                        Crashes.TrackError(ec, new Dictionary<string, string> {
                            { "TotalFuel", TotalFuel },
                        });
                    }
                    return;
                }
                // Converted before the popup opens, so the moment records the amount shown when
                // the user tapped.
                var startingFuel = FuelUnitConverters.ConvertDisplayDoubleToLiters(totalFuelLiters);
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.SetFuelTankToFull, AppResources.Capacity + " " + FuelUnitConverters.ConvertLitersToDisplayDouble(profile.FuelTankCapacity).ToString() + FuelUnitConverters.GetFuelUOM(), AppResources.Save, async () =>
                {
                        var loc = DependencyService.Get<ILocationService>();
                        Position position = loc.GetCurrentPosition();
                        // The delta is capacity minus starting fuel: a 200 capacity with 50 on
                        // board records 150 added.
                        var moment = DependencyService.Get<IDataObjectFactory>().CreateFuelMoment(DateTime.UtcNow, "", position.Latitude, position.Longitude, profile.Id, startingFuel, profile.FuelTankCapacity - startingFuel, DependencyService.Get<ICloudService>().UserId, DateTime.UtcNow.Ticks);
                        moment.Save();
                        moment.SetCloudBoatProfileId(profile.CloudId);
                        MessagingCenter.Send(this, "new moment", (IMoment)moment);

                        if (DependencyService.Get<IBLEService>().IsModuleConnected)
                        {
                            // Connected, the module's fuel on board is set to the full capacity.
                            DependencyService.Get<IEngineService>().WriteToFuelOnBoard((decimal)profile.FuelTankCapacity);
                            MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Fuel Saved" } });
                        }
                        else
                        {
                            try
                            {
                                // The offline amount added is measured from the profile's fuel on
                                // board, not from the displayed TotalFuel.
                                double fuelAdded = profile.FuelTankCapacity - profile.FuelOnboard;
                                profile.SetFuelRemaining(profile.FuelTankCapacity);
                                profile.SetOfflineFuel(fuelAdded);
                                profile?.SetOfflineFuelAdded(true);
                                // Broadcast for other listeners; as in ResetFuel, this instance's
                                // own subscription does not receive it, so the next line applies
                                // it directly.
                                MessagingCenter.Send(this, BLEConstants.ENGINE_DATA_OFFLINE_FUEL_ADJUSTED, profile.FuelTankCapacity.ToString());
                                OnNewOfflineFuelData(profile.FuelTankCapacity.ToString());

                                MetricsManager.TrackEvent(eEventCategory.Action, "User Action", new Dictionary<string, string> { { "Action", "Offline Fuel Updated" } });
                            }
                            catch (Exception ex)
                            {
                                SystemLog.Instance.Error("FuelDetailViewModel.OfflineSetFuel: errorMSG:" + ex.Message);
                            }
                        }

                        // Profiles are synced only for an authenticated cloud user, after the
                        // local changes.
                        if (DependencyService.Get<ICloudService>().IsUserAuthenticated)
                        {
                            await DependencyService.Get<ISyncService>().SyncBoatProfiles.Invoke();
                        }
                }, AppResources.Cancel), true);
            }
            else
            {
                // Without a tank capacity the fill cannot be computed, so the user is offered the
                // boat profile page instead.
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.FuelTankCapacity, AppResources.SetTankCapacityNow, AppResources.OK, async () =>
                {
                    await Task.Delay(200);
                    // Flagged so that coming back from the profile page skips resubscribing and
                    // reloading in Page_Appearing.
                    _navigatingSubPage = true;
                    await Application.Current.MainPage.Navigation.PushAsync(new BoatProfilePage(profile));
                }, AppResources.Cancel), true);
            }
        }

        #endregion
    }
}
