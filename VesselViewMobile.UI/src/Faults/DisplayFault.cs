/*
 * Flattens a fault record from either the Fault model or the stored IRealmFault into bindable
 * strings, colours and flags for the fault list and detail views. Both constructors fill the same
 * fields, except that only the IRealmFault one sets FaultCount and derives a type-based
 * DisplayFaultKey. Some members are computed on every read: IsIgnored and IsBlocked ask
 * IFaultService about FaultKey and EngineId, and ImageSource, FaultColor and ConvertedTimestamp
 * depend on those answers.
 */
namespace VesselViewMobile.UI.Features.Faults
{
    using GenericDataAccess.Faults;
    using System;
    using System.Globalization;
    using VesselViewMobile.Core.Cloud;
    using VesselViewMobile.Core.Engine.Helpers;
    using VesselViewMobile.Core.Faults;
    using VesselViewMobile.Core.Faults.Models;
    using VesselViewMobile.Globalization;
    using VesselViewMobile.Globalization.Resx;
    using Xamarin.Forms;
    public class DisplayFault
    {
        /// <summary>
        /// Culture captured once per instance and used to format ConvertedTimestamp.
        /// </summary>
        private readonly CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

        public int FaultId { get; set; }
        public int EngineId { get; set; }
        public int FaultCount { get; set; }
        public string FaultType { get; set; }
        public string FailureType { get; set; }
        /// <summary>
        /// Also the grouping key in BlockedFaultsListViewModel.GroupFaults, so faults with the same
        /// engine id share one header.
        /// </summary>
        public string EngineDisplayName => $"{AppResources.Engine} : {EngineHelper.GetEngineNameById(EngineId)}";
        
        public string Action { get; set; }
        /// <summary>
        /// Caps long action text at 85 characters plus an ellipsis; a 100-character action becomes
        /// its first 85 characters followed by "...", 88 in all, while null or shorter text is
        /// returned unchanged.
        /// </summary>
        public string ActionTrimmed
        {
            get
            {
                if (!string.IsNullOrEmpty(Action) && Action.Length > 85)
                {
                    return Action.Substring(0, 85) + "...";
                }
                else
                {
                    return Action;
                }
            }
        }
        public string ShortDescription { get; set; }
        public bool IsProcessed { get; set; }
        public string ImageSource => IsIgnored ? "FaultSilencedIcon.png" : "fault_icon.png";
        public bool IsIgnored => DependencyService.Get<IFaultService>().CheckFaultIgnored(FaultKey, EngineId);
        public bool IsBlocked => DependencyService.Get<IFaultService>().CheckFaultBlocked(FaultKey, EngineId);
        public string FaultKey { get; set; }
        public string DisplayFaultKey { get; set; }
        public Color FaultColor => IsIgnored ? Color.Gray : Color.FromRgb(255, 165, 0);
        public bool IsUniversalFault { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        /// <summary>
        /// Blocked faults show no time; others use the "G" pattern, short date plus long time, in
        /// the captured culture, taken from the offset's DateTime without any time-zone conversion.
        /// </summary>
        public string ConvertedTimestamp => IsBlocked ? "" : TimeStamp.DateTime.ToString("G", ci);
        public string SoftwareVersion { get; set; }
        public string SoftwareVersionDisplay => $"{AppResources.SoftwareVersion} : {SoftwareVersion}";
        public string LongDescription { get; set; }

        /// <summary>
        /// FaultCount is not set here and stays 0.
        /// </summary>
        public DisplayFault(Fault fault)
        {
            var auth = DependencyService.Get<ICloudService>().IsUserAuthenticated;
            // Without action text, the placeholder depends on the sign-in state at construction
            // time and does not change if the user later signs in.
            if (!string.IsNullOrEmpty(fault.ActionText))
            {
                Action = fault.ActionText;
            }
            else
            {
                if (auth)
                {
                    Action = AppResources.FaultCheckWithTechnicianForMoreInfo;
                }
                else
                {
                    Action = AppResources.FaultLogInToAccessDetailedInfo;
                }
            }
            EngineId = fault.EnginePosition;
            FaultId = fault.FaultId;
            FaultKey = fault.FaultKey;
            ShortDescription = fault.ShortText;
            IsProcessed = fault.IsTranslationComplete;
            TimeStamp = fault.TimeStamp;
            LongDescription = fault.LongText;
            IsUniversalFault = fault.IsUniversalFault;
            SoftwareVersion = fault.SoftwareVersion;
            FaultType = fault.FaultTypeText;
            FailureType = fault.FailureTypeText;
            DisplayFaultKey = fault.FaultKey;
        }

        public DisplayFault(IRealmFault fault)
        {
            var auth = DependencyService.Get<ICloudService>().IsUserAuthenticated;
            if (!string.IsNullOrEmpty(fault.ActionText))
            {
                Action = fault.ActionText;
            }
            else
            {
                if (auth)
                {
                    Action = AppResources.FaultCheckWithTechnicianForMoreInfo;
                }
                else
                {
                    Action = AppResources.FaultLogInToAccessDetailedInfo;
                }
            }
            FaultCount = fault.FaultCount;
            EngineId = fault.EnginePosition;
            FaultId = fault.FaultId;
            FaultKey = fault.FaultKey;
            ShortDescription = fault.ShortText;
            IsProcessed = fault.IsTranslationComplete;
            TimeStamp = fault.TimeStamp;
            LongDescription = fault.LongText;
            IsUniversalFault = fault.IsUniversalFault;
            SoftwareVersion = fault.SoftwareVersion;
            FaultType = fault.FaultTypeText;
            FailureType = fault.FailureTypeText;
            // Universal or untranslated faults keep the raw key; translated ones show the type and
            // failure ids, so FaultTypeId 12 and FailureTypeId 3 give "12-3".
            DisplayFaultKey = (IsUniversalFault || !IsProcessed) ? fault.FaultKey : $"{fault.FaultTypeId}-{fault.FailureTypeId}";
        }
    }
}
