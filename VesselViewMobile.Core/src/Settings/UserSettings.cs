/*
 * Loads the user's app preferences from a key-value store reached through the dependency service,
 * keeps them in fields, and writes each change back to that store. The constructor reads each key
 * once and falls back to a default when a key is missing or its text does not match a known value.
 * The selection setters update their field, persist the new value as text, mostly broadcast a
 * MessagingCenter message, and stamp LastModifiedDate with the current UTC tick count. The
 * remaining methods map the language selection to web addresses or return fixed addresses.
 */
using System;
using System.Globalization;
using VesselViewMobile.Core.DeviceInfo;
using GenericDataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(VesselViewMobile.Core.Settings.UserSettings))]

namespace VesselViewMobile.Core.Settings
{
        /// <summary>
        /// AllMembers keeps the linker from removing members that are only reached by reflection,
        /// such as the public constructor DependencyService uses to build this class.
        /// </summary>
        [Preserve(AllMembers = true)]
        public class UserSettings : IUserSettings
        {
            #region Constructor

            /// <summary>
            /// Runs when DependencyService first builds this class; with the default global fetch
            /// target that instance is reused, so stored values are read once per app run. Each key
            /// is read on its own, so one unreadable value only resets that one setting.
            /// </summary>
            public UserSettings()
            {
                // A missing key leaves both _language and CultureSelection null; no default
                // language is chosen here.
                _language = DependencyService.Get<IRepositoryHelper>().GetProperty(LANGUAGE_KEY);
                if(null != _language)
                {
                    try
                    {
                        // An unknown culture name throws; the error is logged, CultureSelection
                        // stays null and _language keeps the stored text.
                        CultureSelection = new CultureInfo(_language);
                    }
                    catch (Exception e)
                    {
                        SystemLog.Instance.Error(string.Format("UserSettings.ctor set CultureInfo failure. Culture string: {0} msg: {1}", _language, e));
                    }
                }

                var soundSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(SOUNDS_KEY);
                // Sounds default to On when the key has never been stored.
                if (null == soundSetting)
                {
                    _sounds = OnOffToggle.On;
                }
                else
                {
                    // The comparison is exact and case-sensitive, so only the text "On" turns the
                    // toggle on; "on", "Off" or anything else gives Off.
                    _sounds = soundSetting.Equals(OnOffToggle.On.ToString()) ? OnOffToggle.On : OnOffToggle.Off;
                }

                var autoSyncSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(AUTO_SYNC_KEY);
                if (null == autoSyncSetting)
                {
                    // Auto sync defaults to On when never stored; any stored text other than
                    // exactly "On" reads as Off.
                    _autoSync = OnOffToggle.On;
                }
                else
                {
                    _autoSync = autoSyncSetting.Equals(OnOffToggle.On.ToString()) ? OnOffToggle.On : OnOffToggle.Off;
                }

                var speedUnitsSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(SPEED_UNITS_KEY);
                if (null == speedUnitsSetting)
                {
                        _speedUnits = SpeedUnits.Mph;
                }
                else
                {
                    // Matches enum names exactly: stored "Kph" gives Kph, while "kph" or an
                    // unknown name reaches the final else and becomes Mph.
                    if (SpeedUnits.Mph.ToString().Equals(speedUnitsSetting))
                    {
                        _speedUnits = SpeedUnits.Mph;
                    }
                    else if (SpeedUnits.Kph.ToString().Equals(speedUnitsSetting))
                    {
                        _speedUnits = SpeedUnits.Kph;
                    }
                    else if (SpeedUnits.Knots.ToString().Equals(speedUnitsSetting))
                    {
                        _speedUnits = SpeedUnits.Knots;
                    }
                    else
                    {
                        _speedUnits = SpeedUnits.Mph;
                    }
                }

                var distanceUnitsSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(DISTANCE_UNITS_KEY);
                if ((null == distanceUnitsSetting) ||
                    DistanceUnits.Miles.ToString().Equals(distanceUnitsSetting))
                {
                    _distanceUnits = DistanceUnits.Miles;
                }
                // Miles is assigned before the Km and Nm checks, so null, "Miles" and any
                // unrecognized text all end as Miles; only exact "Km" or "Nm" change it.
                _distanceUnits = DistanceUnits.Miles;
                if (DistanceUnits.Km.ToString().Equals(distanceUnitsSetting))
                {
                    _distanceUnits = DistanceUnits.Km;
                }
                else if (DistanceUnits.Nm.ToString().Equals(distanceUnitsSetting))
                {
                    _distanceUnits = DistanceUnits.Nm;
                }

                var volumeUnitsSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(VOLUME_UNITS_KEY);
                if (null == volumeUnitsSetting)
                {
                    // Gallons are the default both for a missing key and, in the final else, for
                    // text that matches no volume name.
                    _volumeUnits = VolumeUnits.GAL;
                }
                else
                {
                    if (VolumeUnits.L.ToString().Equals(volumeUnitsSetting))
                    {
                        _volumeUnits = VolumeUnits.L;
                    }
                    else if (VolumeUnits.ImpGal.ToString().Equals(volumeUnitsSetting))
                    {
                        _volumeUnits = VolumeUnits.ImpGal;
                    }
                    else if (VolumeUnits.GAL.ToString().Equals(volumeUnitsSetting))
                    {
                        _volumeUnits = VolumeUnits.GAL;
                    }
                    else
                    {
                        _volumeUnits = VolumeUnits.GAL;
                    }
                }

                var fuelEconomyUnitsSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(FUEL_ECONOMY_UNITS_KEY);
                // Null or "Mpg" yields Mpg; the chain below replaces it only when the text is
                // exactly one of the six other unit names.
                if ((null == fuelEconomyUnitsSetting) ||
                    FuelEconomyUnits.Mpg.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.Mpg;
                }
                if (FuelEconomyUnits.Kpl.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.Kpl;
                }
                else if (FuelEconomyUnits.KpImpG.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.KpImpG;
                }
                else if (FuelEconomyUnits.Lp100Km.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.Lp100Km;
                }
                else if (FuelEconomyUnits.Lpnm.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.Lpnm;
                }
                else if (FuelEconomyUnits.Nmpg.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.Nmpg;
                }
                else if (FuelEconomyUnits.Nmpl.ToString().Equals(fuelEconomyUnitsSetting))
                {
                    _fuelEconomyUnits = FuelEconomyUnits.Nmpl;
                }

                var unitsOfMeasureSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(UNITS_OF_MEASURE_KEY);

                if (null == unitsOfMeasureSetting)
                {
                    _unitsOfMeasure = UnitsOfMeasure.Imperial;
                }
                else
                {
                    try
                    {
                        // Enum.Parse here is case-sensitive and also accepts a numeric string, so
                        // "1" parses even when it names no defined member; text it cannot parse
                        // throws and is replaced with Imperial.
                        _unitsOfMeasure = (UnitsOfMeasure)Enum.Parse(typeof(UnitsOfMeasure), unitsOfMeasureSetting);
                    }
                    catch (Exception)
                    {
                        SystemLog.Instance.Error("UserSettings Failed to load Unit of Measure. Resetting to default.");
                        _unitsOfMeasure = UnitsOfMeasure.Imperial;
                    }
                }

                var easyConnectSetting = DependencyService.Get<IRepositoryHelper>().GetProperty(EASY_CONNECT_KEY);
                if (null == easyConnectSetting)
                {
                    _easyConnect = OnOffToggle.On;
                }
                else
                {
                    // Easy connect follows the same rule as the other toggles: missing means On,
                    // exact "On" means On, anything else means Off.
                    _easyConnect = easyConnectSetting.Equals(OnOffToggle.On.ToString()) ? OnOffToggle.On : OnOffToggle.Off;
                }
                var lastMod = DependencyService.Get<IRepositoryHelper>().GetProperty(LAST_MODIFIED_KEY);
                if (null == lastMod)
                {
                    // A missing timestamp becomes 0 ticks, the earliest value a DateTime can hold.
                    _lastmodified = new DateTime().Ticks;
                }
                else
                {
                    // When the text is not a valid long, TryParse writes 0 into _lastmodified and
                    // the ignored result leaves it there, so a corrupt value also reads as 0.
                    long.TryParse(lastMod, out _lastmodified);
                }

            }

            #endregion

            #region Fields

            /// <summary>
            /// Culture name as stored, such as "de-DE"; may be null when the user never chose one.
            /// </summary>
            private string _language;
            private OnOffToggle _sounds;
            private SpeedUnits _speedUnits;
            private DistanceUnits _distanceUnits;
            private VolumeUnits _volumeUnits;
            private FuelEconomyUnits _fuelEconomyUnits;
            private UnitsOfMeasure _unitsOfMeasure;
            private OnOffToggle _autoSync;
            private OnOffToggle _easyConnect;
            /// <summary>
            /// UTC tick count of the most recent settings change, mirrored in the store under
            /// LAST_MODIFIED_KEY.
            /// </summary>
            private long _lastmodified;

            #endregion

            /// <summary>
            /// Store keys for each setting; a saved value is only found again under the identical
            /// key text, so renaming a key loses the user's stored choice for that setting.
            /// </summary>
            private readonly string LANGUAGE_KEY = "LanguageKey";
            private readonly string SOUNDS_KEY = "SoundsKey";
            private readonly string UNITS_OF_MEASURE_KEY = "UnitsOfMeasureKey";
            private readonly string SPEED_UNITS_KEY = "SpeedUnitsKey";
            private readonly string DISTANCE_UNITS_KEY = "DistanceUnitsKey";
            private readonly string VOLUME_UNITS_KEY = "VolumeUnitsKey";
            private readonly string FUEL_ECONOMY_UNITS_KEY = "FuelEconomyUnitsKey";
            private readonly string LAST_MODIFIED_KEY = "LastModifiedKey";
            private readonly string AUTO_SYNC_KEY = "AutoSyncKey";
            private readonly string EASY_CONNECT_KEY = "EasyConnectKey";

            #region Properties

            #region User
            /// <summary>
            /// Setting a language persists it, rebuilds CultureSelection and announces the change;
            /// the getter returns the raw stored name.
            /// </summary>
            public string LanguageSelection
            {
                get
                {
                    return _language;
                }
                set
                {
                    // Runs when no language was set yet or the value differs; assigning the
                    // current non-empty language again does nothing, unlike the other setters,
                    // which always write.
                    if (string.IsNullOrEmpty(_language) || !_language.Equals(value))
                    {
                        var new_selection = false;
                        // A first-time assignment is not counted as a change, so it does not move
                        // LastModifiedDate.
                        if (string.IsNullOrEmpty(_language))
                        {
                            new_selection = true;
                        }
                        _language = value;
                        // The store is written before the culture is built, so an invalid name is
                        // still persisted while CultureSelection keeps its previous value.
                        DependencyService.Get<IRepositoryHelper>().SetProperty(LANGUAGE_KEY, _language);
                        try
                        {
                            CultureSelection = new CultureInfo(_language);
                        }
                        catch (Exception e)
                        {
                            SystemLog.Instance.Error(string.Format("UserSettings.LanguageSelection set CultureInfo failure. Culture string: {0} msg: {1}", _language, e));
                        }
                        // Subscribers to "LanguageUpdated" receive the new name string; it is sent
                        // even when building the CultureInfo failed.
                        MessagingCenter.Send<UserSettings, string>(this, "LanguageUpdated", _language);
                        if (!new_selection)
                        {
                            // Local time is converted to UTC before taking ticks, so the stamp
                            // does not depend on the device time zone: 10:00 local at UTC+2 stores
                            // the ticks of 08:00 UTC.
                            DateTime update = DateTime.Now;
                            update = update.ToUniversalTime();
                            LastModifiedDate = update.Ticks;
                        }
                    }
                }
            }

            /// <summary>
            /// No equality check: every assignment, even of the current value, rewrites the store,
            /// sends "SoundsUpdated" and moves LastModifiedDate forward.
            /// </summary>
            public OnOffToggle SoundsSelection
            {
                get
                {
                    return _sounds;
                }
                set
                {
                    // The field is assigned first so that IsSoundEnabled, which reads it, sends
                    // the new state in the message.
                    _sounds = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SOUNDS_KEY, _sounds.ToString());
                    MessagingCenter.Send<UserSettings, bool>(this, "SoundsUpdated", IsSoundEnabled);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public OnOffToggle AutoSyncSelection
            {
                get
                {
                    return _autoSync;
                }
                set
                {
                    _autoSync = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(AUTO_SYNC_KEY, _autoSync.ToString());
                    // Subscribers get a bool computed from the field just set rather than the enum
                    // value.
                    MessagingCenter.Send<UserSettings, bool>(this, "AutoSyncUpdated", IsAutoSyncEnabled);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public SpeedUnits SpeedUnitsSelection
            {
                get
                {
                    return _speedUnits;
                }
                set
                {
                    _speedUnits = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(SPEED_UNITS_KEY, _speedUnits.ToString());
                    // Unlike the toggle messages, the unit messages carry the enum value itself.
                    MessagingCenter.Send<UserSettings, SpeedUnits>(this, "SpeedUnitsUpdated", _speedUnits);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public DistanceUnits DistanceUnitsSelection
            {
                get
                {
                    return _distanceUnits;
                }
                set
                {
                    _distanceUnits = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(DISTANCE_UNITS_KEY, _distanceUnits.ToString());
                    // The message is sent before LastModifiedDate is stamped, so a subscriber
                    // reading the timestamp during the callback still sees the previous value.
                    MessagingCenter.Send<UserSettings, DistanceUnits>(this, "DistanceUnitsUpdated", _distanceUnits);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public VolumeUnits VolumeUnitsSelection
            {
                get
                {
                    return _volumeUnits;
                }
                set
                {
                    _volumeUnits = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(VOLUME_UNITS_KEY, _volumeUnits.ToString());
                    MessagingCenter.Send<UserSettings, VolumeUnits>(this, "VolumeUnitsUpdated", _volumeUnits);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public FuelEconomyUnits FuelEconomyUnitsSelection
            {
                get
                {
                    return _fuelEconomyUnits;
                }
                set
                {
                    _fuelEconomyUnits = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(FUEL_ECONOMY_UNITS_KEY, _fuelEconomyUnits.ToString());
                    // Written and sent as the enum name, which is the exact text the constructor's
                    // if chain matches when reading it back.
                    MessagingCenter.Send<UserSettings, FuelEconomyUnits>(this, "FuelEconomyUnitsUpdated", _fuelEconomyUnits);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public UnitsOfMeasure UnitsOfMeasureSelection
            {
                get
                {
                    return _unitsOfMeasure;
                }
                set
                {
                    _unitsOfMeasure = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(UNITS_OF_MEASURE_KEY, _unitsOfMeasure.ToString());
                    // The message carries IsMetric, so listeners only learn metric or not; any
                    // value other than Metric arrives as false.
                    MessagingCenter.Send<UserSettings, bool>(this, "UnitsOfMeasureUpdated", IsMetric);
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            public OnOffToggle EasyConnectSelection
            {
                get
                {
                    return _easyConnect;
                }
                set
                { 
                    // Easy connect changes are persisted and timestamped but no message is sent,
                    // so listeners must read EasyConnectSelection themselves.
                    _easyConnect = value;
                    DependencyService.Get<IRepositoryHelper>().SetProperty(EASY_CONNECT_KEY, _easyConnect.ToString());
                    DateTime update = DateTime.Now;
                    update = update.ToUniversalTime();
                    LastModifiedDate = update.Ticks;
                }
            }

            /// <summary>
            /// True only for Metric; every other UnitsOfMeasure value counts as not metric.
            /// </summary>
            public bool IsMetric => UnitsOfMeasureSelection == UnitsOfMeasure.Metric;

            public bool IsSoundEnabled => SoundsSelection == OnOffToggle.On;

            public bool IsAutoSyncEnabled => AutoSyncSelection == OnOffToggle.On;

            /// <summary>
            /// Set by the constructor and the language setter from _language; as a public
            /// auto-property it can also be assigned directly without changing _language or the
            /// store.
            /// </summary>
            public CultureInfo CultureSelection { get; set; }

            /// <summary>
            /// The setter persists the value but sends no message and does not stamp itself; it
            /// accepts any long, including one older than the current value.
            /// </summary>
            public long LastModifiedDate
            {
                get
                {
                    return _lastmodified;
                }
                set
                {
                    _lastmodified = value;
                    // Stored as decimal text so the constructor's long.TryParse can read it back.
                    DependencyService.Get<IRepositoryHelper>().SetProperty(LAST_MODIFIED_KEY, _lastmodified.ToString());
                }
            }

            #endregion

            #region Get Localized URLs

            /// <summary>
            /// Matches the exact culture name in LanguageSelection; a null selection or any name
            /// not listed, such as "en-GB", falls to the default US English address.
            /// </summary>
            public string GetLocalizedPrivacyPolicyURL()
            {
                switch (LanguageSelection)
                {
                    case "nl-NL":
                        return "https://www.enginemaker.example/nl/nl/privacy-policy";
                    case "en-US":
                        return "https://www.enginemaker.example/en/us/privacy-policy";
                    case "fi-FI":
                        return "https://www.enginemaker.example/fi/fi/privacy-policy";
                    case "fr-FR":
                        return "https://www.enginemaker.example/fr/fr/privacy-policy";
                    case "de-DE":
                        return "https://www.enginemaker.example/de/de/privacy-policy";
                    case "it-IT":
                        return "https://www.enginemaker.example/it/it/privacy-policy";
                    case "ja-JP":
                        return "https://www.enginemaker.example/ja/asia/privacy-policy";
                    case "nb-NO":
                        return "https://www.enginemaker.example/no/no/privacy-policy";
                    case "pt-BR":
                        return "https://www.enginemaker.example/pt/br/privacy-policy";
                    case "pt-PT":
                        return "https://www.enginemaker.example/pt/europe/privacy-policy";
                    case "ru-RU":
                        return "https://www.enginemaker.example/ru/ru/privacy-policy";
                    case "zh-CN":
                        return "https://www.enginemaker.example/zh/china/privacy-policy";
                    case "es-ES":
                        return "https://www.enginemaker.example/es/europe/privacy-policy";
                    case "sv-SE":
                        return "https://www.enginemaker.example/sv/se/privacy-policy";
                    default:
                        return "https://www.enginemaker.example/en/us/privacy-policy";
                }
            }
            /// <summary>
            /// Returns the same address whatever the language selection is.
            /// </summary>
            public string GetLocalizedDoNotSellURL()
            {
                return "http://www.holdingco.example/DSAR";
            }
            /// <summary>
            /// Returns the same address whatever the language selection is.
            /// </summary>
            public string GetLocalizedTermsOfUseURL()
            {
                return "https://www.holdingco.example/terms-of-use";
            }

            /// <summary>
            /// Covers fewer cultures than the privacy policy lookup: ja-JP, pt-BR and zh-CN have no
            /// case here and get the default US English page.
            /// </summary>
            public string GetLocalizedVVMProductPage()
            {
                switch (LanguageSelection)
                {
                    case "nl-NL":
                        return "https://www.enginemaker.example/nl/nl/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "en-US":
                        return "https://www.enginemaker.example/en/us/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "fi-FI":
                        return "https://www.enginemaker.example/fi/fi/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "fr-FR":
                        return "https://www.enginemaker.example/fr/fr/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "de-DE":
                        return "https://www.enginemaker.example/de/de/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "it-IT":
                        return "https://www.enginemaker.example/it/it/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "nb-NO":
                        return "https://www.enginemaker.example/no/no/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "pt-PT":
                        return "https://www.enginemaker.example/pt/europe/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "ru-RU":
                        return "https://www.enginemaker.example/ru/ru/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "es-ES":
                        return "https://www.enginemaker.example/es/europe/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    case "sv-SE":
                        return "https://www.enginemaker.example/sv/se/gauges-and-controls/gauges-displays/vesselview-mobile/";
                    default:
                        return "https://www.enginemaker.example/en/us/gauges-and-controls/gauges-displays/vesselview-mobile/";
                }
            }

            /// <summary>
            /// Fixed address, independent of the language selection.
            /// </summary>
            public string GetFaqUrl()
            {
                return "https://p.widencdn.net/hxqqkg/8M01273408_Final";
            }

            /// <summary>
            /// Fixed US English address, independent of the language selection.
            /// </summary>
            public string GetBoatingTipsUrl()
            { 
                return "https://www.enginemaker.example/en/us/landing/boating-basics/";
            }

        /// <summary>
        /// Fixed address, independent of the language selection.
        /// </summary>
        public string GetVVMVideoPlaylistUrl()
        {
            return "https://www.youtube.com/playlist?list=PLZaU9l_NpP870fMB0yinq3-AmNSzQ_5kb";
        }

        /// <summary>
        /// Fixed address, independent of the language selection.
        /// </summary>
        public string GetModuleStoreUrl()
        {
            return "https://publications.holdingco.example/ProductDetails.asp?ProductCode=VV-MM";
        }
        /// <summary>
        /// Fixed US English address with tracking query parameters, independent of the language
        /// selection.
        /// </summary>
        public string GetMppInfoUrl()
        {
            return "https://www.enginemaker.example/en/us/mpp/product-protection/extended-product-protection/?utm_source=vvm&utm_medium=app&utm_campaign=mpp";
        }
        #endregion
    }
    #endregion

}
