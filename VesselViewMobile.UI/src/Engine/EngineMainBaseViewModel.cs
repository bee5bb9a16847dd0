/*
 * Drives the live engine dashboard. The constructor reads the culture, the units and the boat
 * profile, creates the four engine display objects, fills them from the services' current values
 * and then subscribes to MessagingCenter. Engine data messages and active-engine changes both end
 * in ShowEngineData; an active-engine change also re-runs CheckFaults. Location messages update
 * Speed, and settings messages refresh the unit texts. The three tap commands share OpenPage and
 * its tap lock. Each Subscribe has a matching Unsubscribe in CleanUp with the same sender type,
 * payload type and message name, and any new subscription needs both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.Fuel;
using VesselViewMobile.UI.Features.Speed;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Engine
{
    /// <summary>
    /// The live engine dashboard shown while engines report: readings per engine, fuel remaining
    /// and GPS speed. Taps open the sensor pages, the fuel screen and the speed screen. CleanUp
    /// must run when the dashboard is dropped, or its message handlers stay registered.
    /// </summary>
    public class EngineMainBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// The same array drives both the subscribe and the unsubscribe loops, so a message added
        /// here stays paired automatically.
        /// </summary>
        private static readonly string[] EngineDataMessages =
        {
            BLEConstants.ENGINE_DATA_RPM_CHANGED, BLEConstants.ENGINE_DATA_TEMP_CHANGED, BLEConstants.ENGINE_DATA_VOLTAGE_CHANGED,
            BLEConstants.ENGINE_DATA_OIL_PRESS_CHANGED, BLEConstants.ENGINE_DATA_OIL_TEMP_CHANGED, BLEConstants.ENGINE_DATA_BLOCK_PRESS_CHANGED,
            BLEConstants.ENGINE_DATA_SEAWATER_TEMP_CHANGED, BLEConstants.ENGINE_DATA_FUEL_CHANGED, BLEConstants.ENGINE_DATA_RUNTIME_CHANGED
        };

        /// <summary>
        /// The user's culture number format, used for one-decimal readings so the decimal separator
        /// matches the app's language.
        /// </summary>
        private readonly NumberFormatInfo _nfi;
        /// <summary>
        /// Kept so location updates can choose the speed text for the current unit; the
        /// SpeedUnitsUpdated handler replaces it.
        /// </summary>
        private SpeedUnits _speedUnit;
        private string _fuelUnitText;
        private string _speedUnitsText;
        /// <summary>
        /// Both texts show "-" until a first reading arrives.
        /// </summary>
        private string _fuelRemainingText = "-";
        private string _speed = "-";
        private bool _fuelMismatch;

        public EngineDisplayData Engine1 { get; }
        public EngineDisplayData Engine2 { get; }
        public EngineDisplayData Engine3 { get; }
        public EngineDisplayData Engine4 { get; }
        /// <summary>
        /// Builds a new array on each access; index i is engine i + 1, the order ShowEngineData and
        /// OnMaintenanceDue depend on.
        /// </summary>
        private EngineDisplayData[] Engines => new[] { Engine1, Engine2, Engine3, Engine4 };

        public string BoatName { get; }
        public string FuelUnitText
        {
            get { return _fuelUnitText; }
            private set { SetObservableProperty(ref _fuelUnitText, value); }
        }

        public string SpeedUnitsText
        {
            get { return _speedUnitsText; }
            private set { SetObservableProperty(ref _speedUnitsText, value); }
        }

        public string FuelRemainingText
        {
            get { return _fuelRemainingText; }
            set { SetObservableProperty(ref _fuelRemainingText, value); }
        }

        /// <summary>
        /// Shows the mismatch icon and is passed on to the fuel screen. Nothing in the app detects
        /// a mismatch yet, so it stays false until something sets it.
        /// </summary>
        public bool FuelMismatch
        {
            get { return _fuelMismatch; }
            set { SetObservableProperty(ref _fuelMismatch, value); }
        }

        /// <summary>
        /// GPS speed as text in the user's unit, as the location data formats it.
        /// </summary>
        public string Speed
        {
            get { return _speed; }
            set { SetObservableProperty(ref _speed, value); }
        }

        public ICommand EngineTapCommand { get; }
        public ICommand FuelTapCommand { get; }
        public ICommand SpeedTapCommand { get; }

        public EngineMainBaseViewModel()
        {
            // This format is fixed at construction, so a later language change does not reach this
            // dashboard.
            _nfi = NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo());
            _speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;
            SpeedUnitsText = GetSpeedUnitText(_speedUnit);
            FuelUnitText = FuelUnitConverters.GetFuelUOM();

            IBoatProfile profile = DependencyService.Get<IProfileService>().Current;
            // With no current profile, BoatName is null and every engine below is sized as if the
            // boat had one engine.
            BoatName = profile?.BoatName;

            Engine1 = new EngineDisplayData(1);
            Engine2 = new EngineDisplayData(2);
            Engine3 = new EngineDisplayData(3);
            Engine4 = new EngineDisplayData(4);
            foreach (var engine in Engines)
            {
                // Every engine gets the same engine count from the profile, not its own position.
                engine.SetImageWidth(profile?.NumberOfEngines ?? 1);
            }

            // Each command passes a factory rather than a page, so a page is created only after
            // OpenPage gets the tap lock.
            EngineTapCommand = new Command(async () => await OpenPage(() => new EngineInfoCarouselPage()));
            FuelTapCommand = new Command(async () => await OpenPage(CreateFuelPage));
            SpeedTapCommand = new Command(async () => await OpenPage(CreateSpeedPage));

            // Current values are loaded before subscribing, so the dashboard shows data at once
            // instead of waiting for the next message.
            OnActiveEnginesChanged(DependencyService.Get<IEngineService>().GetCurrentActiveEngines());
            // The location service may be missing; OnLocationUpdate ignores the resulting null.
            OnLocationUpdate(DependencyService.Get<ILocationService>()?.GetCurrentSpeedData());
            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            // Every engine data message carries the whole list, so one handler shows all readings.
            foreach (var message in EngineDataMessages)
            {
                // Each engine data message carries the whole reading list, so one handler serves
                // all of them.
                MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, message, (sender, payload) => ShowEngineData(payload));
            }
            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) => OnActiveEnginesChanged(payload));
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) => CheckFaults());
            MessagingCenter.Subscribe<IEngineService, int>(this, EngineConstants.ENGINE_MAINTENANCE_DUE, (sender, engineId) => OnMaintenanceDue(engineId));
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) => OnLocationUpdate(arg));
            // The assignment inside the call stores the new unit for later location updates and
            // formats its text in a single step.
            MessagingCenter.Subscribe<UserSettings, SpeedUnits>(this, "SpeedUnitsUpdated", (sender, unit) => SpeedUnitsText = GetSpeedUnitText(_speedUnit = unit));
            // The payload is unused; the unit text is fetched again from FuelUnitConverters.
            MessagingCenter.Subscribe<UserSettings, VolumeUnits>(this, "VolumeUnitsUpdated", (sender, unit) => FuelUnitText = FuelUnitConverters.GetFuelUOM());
        }

        /// <summary>
        /// Unsubscribe matches on sender type, payload type and message name; any mismatch with
        /// SubscribeToMessages leaves that handler registered.
        /// </summary>
        public void CleanUp()
        {
            foreach (var message in EngineDataMessages)
            {
                MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, message);
            }
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Unsubscribe<IEngineService, int>(this, EngineConstants.ENGINE_MAINTENANCE_DUE);
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            MessagingCenter.Unsubscribe<UserSettings, SpeedUnits>(this, "SpeedUnitsUpdated");
            MessagingCenter.Unsubscribe<UserSettings, VolumeUnits>(this, "VolumeUnitsUpdated");
        }

        /// <summary>
        /// An engine that stops reporting is reset to "-" by its own IsActive setter.
        /// </summary>
        private void OnActiveEnginesChanged(ActiveEngines activeEngines)
        {
            // A null update leaves the current engine flags as they are.
            if (activeEngines == null)
                return;

            Engine1.IsActive = activeEngines.Engine1;
            Engine2.IsActive = activeEngines.Engine2;
            Engine3.IsActive = activeEngines.Engine3;
            Engine4.IsActive = activeEngines.Engine4;

            // Current data is pushed through right away, so engines that just became active get
            // values without waiting for the next message.
            ShowEngineData(DependencyService.Get<IEngineService>().GetCurrentEngineData());
            CheckFaults();
        }

        /// <summary>
        /// Entry i of the list is engine i + 1; inactive engines keep "-". Fuel remaining is
        /// boat-wide and read from the first entry.
        /// </summary>
        private void ShowEngineData(List<EngineData> data)
        {
            if (data == null || data.Count < 1)
                return;

            var engines = Engines;
            // The loop stops at the shorter of four and the list length. A two-entry list fills
            // engines 1 and 2 and leaves 3 and 4 as they were.
            for (int i = 0; i < engines.Length && i < data.Count; i++)
            {
                if (!engines[i].IsActive)
                    continue;

                EngineData reading = data[i];
                engines[i].RPM = reading.RPM.ToString("0");
                engines[i].Temp = reading.StarboardCoolantTemp.ToString("0");
                engines[i].Voltage = reading.Voltage.ToString("0.0", _nfi);
                engines[i].OilPressure = reading.OilPressure.ToString("0.0", _nfi);
                engines[i].OilTemp = reading.OilTemperature.ToString("0");
                engines[i].BlockPressure = reading.BlockPressure.ToString("0.0", _nfi);
                engines[i].SeawaterTemp = reading.SeawaterTemperature.ToString("0");
                engines[i].EngineHours = reading.EngineRunTime.ToString("0.0", _nfi);
                // Fuel flow is converted from litres to the user's volume unit with one decimal
                // before formatting.
                engines[i].FuelFlow = FuelUnitConverters.ConvertLitersToDisplayDouble(reading.FuelFlowTotal, 1).ToString("0.0", _nfi);
            }

            // This line is outside the loop, so fuel remaining updates even when engine 1 is
            // inactive. With "0.#", a value of 12.0 shows as "12" and 12.3 as "12.3".
            FuelRemainingText = FuelUnitConverters.ConvertLitersToDisplayDouble(data[0].FuelRemaining, 1).ToString("0.#", _nfi);
        }

        private void CheckFaults()
        {
            var faultService = DependencyService.Get<IFaultService>();
            foreach (var engine in Engines)
            {
                // The IsActive check comes first, so inactive engines never show a fault and the
                // fault service is asked only about active ones.
                engine.HasActiveFault = engine.IsActive && faultService.CheckActiveFaultsByEngineId(engine.EngineId);
            }
        }

        private void OnMaintenanceDue(int engineId)
        {
            // Ids outside 1 to 4 are ignored. The flag is only ever set here, never cleared.
            if (engineId >= 1 && engineId <= 4)
            {
                Engines[engineId - 1].RequiresMaintenance = true;
            }
        }

        private void OnLocationUpdate(GeoLocationPosition location)
        {
            if (location != null)
            {
                Speed = GetSpeedText(location, _speedUnit);
            }
        }

        private async Task OpenPage(Func<Page> createPage)
        {
            // All three commands share this view model's lock, so a second tap while a push is
            // running is dropped instead of pushing another page.
            if (!this.AcquireTapLock())
                return;

            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(createPage());
            }
            finally
            {
                // Releasing in finally means a failed push cannot leave every tap command blocked.
                this.ReleaseTapLock();
            }
        }

        private Page CreateFuelPage()
        {
            // The mismatch flag is passed as it is now; later changes do not reach the page.
            var page = new FuelDetailPage();
            // The view model makes itself the page's binding context.
            new FuelDetailViewModel(page, FuelMismatch);
            return page;
        }

        /// <summary>
        /// The speed screen: current, peak and average GPS speed.
        /// </summary>
        internal static Page CreateSpeedPage()
        {
            // The speed screen is built in code: a black page holding the current-speed view.
            var page = new ContentPage { BackgroundColor = Color.Black, Content = new CurrentSpeedView() };
            // The view model makes itself the page's binding context.
            new SpeedInfoViewModel(page);
            return page;
        }

        /// <summary>
        /// Knots and KPH are shown as such; any other unit as MPH.
        /// </summary>
        internal static string GetSpeedUnitText(SpeedUnits unit)
        {
            switch (unit)
            {
                case SpeedUnits.Knots:
                    return AppResources.KnotsAbbreviation;
                case SpeedUnits.KPH:
                    return "KPH";
                default:
                    return "MPH";
            }
        }

        internal static string GetSpeedText(GeoLocationPosition location, SpeedUnits unit)
        {
            // The unit choices match GetSpeedUnitText: Knots and KPH have their own text, and any
            // other unit uses the default ClippedSpeed.
            switch (unit)
            {
                case SpeedUnits.Knots:
                    return location.ClippedSpeedKnots;
                case SpeedUnits.KPH:
                    return location.ClippedSpeedKph;
                default:
                    return location.ClippedSpeed;
            }
        }
    }
}
