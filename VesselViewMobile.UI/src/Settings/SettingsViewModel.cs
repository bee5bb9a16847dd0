/*
 * Drives the settings screen. Each row's text or visibility is a computed property read from
 * IUserSettings, the cloud service or the BLE service. Each choice or on/off command changes a
 * setting through Store, which applies the change and then raises change notifications for all the
 * row properties, so the bound page rereads them. Unit rows go through the generic Choose, which
 * shows a map's display names in an action sheet and maps the picked name back to its enum key;
 * the language row does the same with culture names. Appearing refreshes the rows and subscribes
 * to BLE state messages, and Disappearing unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.Sync;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Settings
{
    /// <summary>
    /// View model for the settings screen. Each row shows the current choice from the user
    /// settings; tapping a row offers the choices in an action sheet (on/off rows just flip) and
    /// stores the pick.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// The culture names offered in the language list.
        /// </summary>
        static readonly string[] Languages = { "en-US", "de-DE", "es-ES", "fr-FR", "it-IT" };

        /// <summary>
        /// Each map gives the display name of every unit. A row's value property indexes the map
        /// with the stored setting, so a value without an entry throws KeyNotFoundException. Choose
        /// maps a picked name back to its key, so the names within a map must be distinct.
        /// </summary>
        static readonly Dictionary<SpeedUnits, string> SpeedNames = new Dictionary<SpeedUnits, string>
        {
            { SpeedUnits.Mph, "MPH" }, { SpeedUnits.Kph, "KPH" }, { SpeedUnits.Knots, "Knots" }
        };

        static readonly Dictionary<DistanceUnits, string> DistanceNames = new Dictionary<DistanceUnits, string>
        {
            { DistanceUnits.Miles, "Miles" }, { DistanceUnits.Km, "Kilometers" }, { DistanceUnits.Nm, "Nautical Miles" }
        };

        static readonly Dictionary<VolumeUnits, string> VolumeNames = new Dictionary<VolumeUnits, string>
        {
            { VolumeUnits.GAL, "Gallons (US)" }, { VolumeUnits.ImpGal, "Gallons (UK)" }, { VolumeUnits.L, "Liters" }
        };

        static readonly Dictionary<FuelEconomyUnits, string> FuelEconomyNames = new Dictionary<FuelEconomyUnits, string>
        {
            { FuelEconomyUnits.Mpg, "MPG" }, { FuelEconomyUnits.KpImpG, "KM/Gal (UK)" }, { FuelEconomyUnits.Kpl, "KM/L" },
            { FuelEconomyUnits.Lp100Km, "L/100 KM" }, { FuelEconomyUnits.Nmpg, "NM/Gal" }, { FuelEconomyUnits.Nmpl, "NM/L" },
            { FuelEconomyUnits.Lpnm, "L/NM" }
        };

        static readonly Dictionary<UnitsOfMeasure, string> UnitsOfMeasureNames = new Dictionary<UnitsOfMeasure, string>
        {
            { UnitsOfMeasure.Imperial, "Imperial" }, { UnitsOfMeasure.Metric, "Metric" }
        };

        /// <summary>
        /// The page is used to show the action sheets and the alert, and to push the sync detail
        /// page.
        /// </summary>
        readonly Page _page;
        readonly IUserSettings _settings;

        public SettingsViewModel(Page page)
        {
            _page = page;
            _settings = DependencyService.Get<IUserSettings>();

            LanguageTapCommand = new Command(async () => await OnLanguageTapped());
            // On/off rows skip the action sheet: the stored value flips and Store refreshes the
            // rows.
            SoundTapCommand = new Command(() => Store(() => _settings.SoundsSelection = Flip(_settings.SoundsSelection)));
            AutoSyncTapCommand = new Command(() => Store(() => _settings.AutoSyncSelection = Flip(_settings.AutoSyncSelection)));
            EasyConnectTapCommand = new Command(() => Store(() => _settings.EasyConnectSelection = Flip(_settings.EasyConnectSelection)));
            // Each unit row passes Choose its title, its name map and a setter for the matching
            // setting.
            SpeedTapCommand = new Command(async () => await Choose(AppResources.SpeedUnit, SpeedNames, v => _settings.SpeedUnitsSelection = v));
            DistanceTapCommand = new Command(async () => await Choose(AppResources.DistanceUnit, DistanceNames, v => _settings.DistanceUnitsSelection = v));
            VolumeTapCommand = new Command(async () => await Choose(AppResources.VolumeUnit, VolumeNames, v => _settings.VolumeUnitsSelection = v));
            FuelEconomyTapCommand = new Command(async () => await Choose(AppResources.MileageUnits, FuelEconomyNames, v => _settings.FuelEconomyUnitsSelection = v));
            UoMTapCommand = new Command(async () => await Choose(AppResources.UnitsOfMeasurement, UnitsOfMeasureNames, v => _settings.UnitsOfMeasureSelection = v));
            SyncDataTapCommand = new Command(async () => await OnSyncDataTapped());
            FactoryResetTapCommand = new Command(async () => await OnFactoryResetTapped());
        }

        #region Row values

        /// <summary>
        /// With no stored culture, the row shows the device's current UI culture.
        /// </summary>
        public string LanguageValue => CultureName(_settings.CultureSelection ?? CultureInfo.CurrentUICulture);
        public string SoundsValue => _settings.SoundsSelection.ToString();
        public string AutoSyncValue => _settings.AutoSyncSelection.ToString();
        public string EasyConnectValue => _settings.EasyConnectSelection.ToString();
        public string SpeedUnitValue => SpeedNames[_settings.SpeedUnitsSelection];
        public string DistanceUnitValue => DistanceNames[_settings.DistanceUnitsSelection];
        public string VolumeUnitValue => VolumeNames[_settings.VolumeUnitsSelection];
        public string FuelEconomyUnitValue => FuelEconomyNames[_settings.FuelEconomyUnitsSelection];
        public string UnitOfMeasureValue => UnitsOfMeasureNames[_settings.UnitsOfMeasureSelection];

        /// <summary>
        /// Syncing needs a signed-in user.
        /// </summary>
        public bool SyncVisible => DependencyService.Get<ICloudService>().IsUserAuthenticated;
        public string SyncDataValue => AppResources.BackupApplicationData;

        /// <summary>
        /// The factory reset acts on the connected module, so the row shows only while one is
        /// connected, with the module's name.
        /// </summary>
        public bool FactoryResetVisible => DependencyService.Get<IBLEService>().IsModuleConnected;
        /// <summary>
        /// Empty while no module is connected; null when the BLE service returns no device info.
        /// </summary>
        public string FactoryResetValue => FactoryResetVisible ? DependencyService.Get<IBLEService>().GetConnectedDeviceInfo()?.Name : string.Empty;

        #endregion

        #region Commands

        public ICommand LanguageTapCommand { get; }
        public ICommand SoundTapCommand { get; }
        public ICommand AutoSyncTapCommand { get; }
        public ICommand EasyConnectTapCommand { get; }
        public ICommand SpeedTapCommand { get; }
        public ICommand DistanceTapCommand { get; }
        public ICommand VolumeTapCommand { get; }
        public ICommand FuelEconomyTapCommand { get; }
        public ICommand UoMTapCommand { get; }
        public ICommand SyncDataTapCommand { get; }
        public ICommand FactoryResetTapCommand { get; }

        #endregion

        public void Appearing()
        {
            // The sign-in and the module connection can change while the page is hidden.
            RefreshValues();
            // The handler may run off the main thread, so the refresh, which updates bound views,
            // is posted to the main thread.
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(RefreshValues);
            });
        }

        public void Disappearing()
        {
            // Removes the subscription made in Appearing, so BLE state messages stop refreshing
            // the rows while the page is hidden.
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
        }

        async Task OnLanguageTapped()
        {
            if (this.AcquireTapLock())
            {
                // The shown names are built from Languages in the same order, so a position in
                // names is the same position in Languages.
                var names = Languages.Select(l => CultureName(new CultureInfo(l))).ToArray();
                var choice = await _page.DisplayActionSheet(AppResources.Language, AppResources.Cancel, null, names);
                // Cancel or a dismissed sheet gives a choice that is not in names, and an index of
                // -1. Picking the second name gives 1 and stores "de-DE".
                var index = Array.IndexOf(names, choice);

                // The settings announce a new language, and the app rebuilds its pages in it.
                if (index >= 0)
                {
                    Store(() => _settings.LanguageSelection = Languages[index]);
                }

                this.ReleaseTapLock();
            }
        }

        async Task Choose<T>(string title, Dictionary<T, string> names, Action<T> select)
        {
            if (this.AcquireTapLock())
            {
                var choice = await _page.DisplayActionSheet(title, AppResources.Cancel, null, names.Values.ToArray());
                // Cancel or a dismissed sheet matches no name and gives zero matches; a pick is
                // stored only when exactly one name matches.
                var picked = names.Where(n => n.Value == choice).ToList();

                if (picked.Count == 1)
                {
                    Store(() => select(picked[0].Key));
                }

                this.ReleaseTapLock();
            }
        }

        async Task OnSyncDataTapped()
        {
            if (this.AcquireTapLock())
            {
                // The tap lock is released once the push finishes, not when the detail page
                // closes.
                await _page.Navigation.PushAsync(new SyncDetailPage());
                this.ReleaseTapLock();
            }
        }

        async Task OnFactoryResetTapped()
        {
            if (this.AcquireTapLock())
            {
                // DisplayAlert returns true only for the Yes button; No leaves the module
                // untouched.
                if (await _page.DisplayAlert(AppResources.FactoryReset, AppResources.AreYouSure, AppResources.Yes, AppResources.No))
                {
                    MetricsManager.TrackEvent(eEventCategory.Settings, "User Action", new Dictionary<string, string> { { "Action", "Factory Reset" } });
                    await DependencyService.Get<IModuleService>().FactoryDataReset();
                }

                this.ReleaseTapLock();
            }
        }

        void Store(Action change)
        {
            // The change runs first, so the refreshed rows read the new value.
            change();
            RefreshValues();
        }

        void RefreshValues()
        {
            // All thirteen row properties are raised after every change, whichever one it touched.
            // A new row property has to be added here for it to refresh.
            foreach (var name in new[] { nameof(LanguageValue), nameof(SoundsValue), nameof(AutoSyncValue), nameof(EasyConnectValue),
                nameof(SpeedUnitValue), nameof(DistanceUnitValue), nameof(VolumeUnitValue), nameof(FuelEconomyUnitValue),
                nameof(UnitOfMeasureValue), nameof(SyncVisible), nameof(SyncDataValue), nameof(FactoryResetVisible), nameof(FactoryResetValue) })
            {
                OnPropertyChanged(name);
            }
        }

        static OnOffToggle Flip(OnOffToggle value)
        {
            // Any value other than On becomes On.
            return value == OnOffToggle.On ? OnOffToggle.Off : OnOffToggle.On;
        }

        static string CultureName(CultureInfo culture)
        {
            var name = culture.NativeName;
            // The first letter is uppercased by the culture's own rules, so "français (France)"
            // becomes "Français (France)". An empty native name falls back to the culture name,
            // such as "de-DE".
            return string.IsNullOrEmpty(name) ? culture.Name : char.ToUpper(name[0], culture) + name.Substring(1);
        }
    }
}
