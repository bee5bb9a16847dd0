/*
 * Declares the user's stored preferences: culture, language, unit choices, and the sound,
 * auto-sync and easy-connect toggles. It also holds a last-modified value, three read-only flags
 * and getters for locale-specific web addresses.
 */
using System.Globalization;

namespace VesselViewMobile.Core.Settings
{
  public interface IUserSettings
  {
    CultureInfo CultureSelection { get; set; }

    string LanguageSelection { get; set; }

    OnOffToggle SoundsSelection { get; set; }

    SpeedUnits SpeedUnitsSelection { get; set; }

    DistanceUnits DistanceUnitsSelection { get; set; }

    VolumeUnits VolumeUnitsSelection { get; set; }

    FuelEconomyUnits FuelEconomyUnitsSelection { get; set; }

    UnitsOfMeasure UnitsOfMeasureSelection { get; set; }

    OnOffToggle AutoSyncSelection { get; set; }

    OnOffToggle EasyConnectSelection { get; set; }

    long LastModifiedDate { get; set; }

    /// <summary>
    /// These three have no setter, so they cannot be assigned through this interface.
    /// </summary>
    bool IsMetric { get; }

    bool IsSoundEnabled { get; }

    bool IsAutoSyncEnabled { get; }

    #region Locale Specific Urls

    /// <summary>
    /// These getters take no arguments, so the caller never passes a locale.
    /// </summary>
    string GetLocalizedPrivacyPolicyURL();

    string GetLocalizedDoNotSellURL();

    string GetLocalizedTermsOfUseURL();

    string GetLocalizedVVMProductPage();

    string GetBoatingTipsUrl();

    string GetVVMVideoPlaylistUrl();

    string GetFaqUrl();

    string GetModuleStoreUrl();

    string GetMppInfoUrl();

    #endregion

  }
}
