/*
 * Holds one decoded fault as the app shows and stores it: identifiers, engine position, software
 * version, localized texts and whether translation is complete. The three constructors all start
 * from the raw IFault and differ in where the rest comes from: the raw fault alone, a stored
 * record reused by FaultService, or a cloud decode response. The key comes from the IFaultService
 * registered with DependencyService, so construction needs that service to be resolvable. The raw
 * fault must be a BaseFault for the Base cast to succeed.
 */
using System;

namespace VesselViewMobile.Core.Faults.Models
{
    public class Fault
    {
        public string FaultKey { get; set; }
        public int FaultId { get; set; }
        public int UniversalizedFaultId { get; set; }
        public Boolean IsActive { get; set; }
        public bool IsUniversalFault { get; set; }
        public string SoftwareVersion { get; set; }
        public int FailureTypeId { get; set; }
        public int ActionId { get; set; }
        public int ShortId { get; set; }
        public int LongId { get; set; }
        public int FaultTypeId { get; set; }
        public int EnginePosition { get; set; }
        public string FaultTypeText { get; set; }
        public string FailureTypeText { get; set; }
        public string ActionText { get; set; }
        public string ShortText { get; set; }
        public string LongText { get; set; }
        public bool IsTranslationComplete { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public BaseFault Base { get; set; }

        /// <summary>
        /// Fills in only what the raw fault carries; no texts are set and IsTranslationComplete is
        /// false.
        /// </summary>
        public Fault(IFault fault)
        {
            Base = (BaseFault)fault;
            IsUniversalFault = fault.FaultType == FaultType.Universal;
            FaultKey = Xamarin.Forms.DependencyService.Get<IFaultService>().GetFaultKey(fault);
            if (IsUniversalFault)
            {
                FailureTypeId = ((UniversalFault)fault).FailureTypeId;
                ActionId = ((UniversalFault)fault).ActionId;
                ShortId = ((UniversalFault)fault).ShortId;
                LongId = ((UniversalFault)fault).LongId;
            }
            IsTranslationComplete = false;
            FaultId = fault.FaultId;
            EnginePosition = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            // The timestamp's kind is set to UTC without converting its value.
            TimeStamp = DateTime.SpecifyKind(fault.TimeStamp, DateTimeKind.Utc);
            IsActive = fault.IsActive;
            SoftwareVersion = FaultHelper.GetSoftwareVersionForFault(fault);
        }

        /// <summary>
        /// Copies identity and translated texts from the stored record, keeping only the timestamp,
        /// active flag and Base from the live fault. FaultId falls back to the live value when the
        /// record holds 0.
        /// </summary>
        public Fault(IFault fault, GenericDataAccess.Faults.IRealmFault previousFault)
        {
            Base = (BaseFault)fault;
            TimeStamp = DateTime.SpecifyKind(fault.TimeStamp, DateTimeKind.Utc);
            IsActive = fault.IsActive;
            IsUniversalFault = previousFault.IsUniversalFault;
            FaultKey = previousFault.FaultKey;
            FailureTypeId = previousFault.FailureTypeId;
            ActionId = previousFault.ActionId;
            ShortId = previousFault.ShortId;
            LongId = previousFault.LongId;
            IsTranslationComplete = previousFault.IsTranslationComplete;
            FaultId = previousFault.FaultId != 0 ? previousFault.FaultId : fault.FaultId;
            EnginePosition = previousFault.EnginePosition;
            SoftwareVersion = previousFault.SoftwareVersion;
            FaultTypeId = previousFault.FaultTypeId;
            FaultTypeText = previousFault.FaultTypeText;
            FailureTypeText = previousFault.FailureTypeText;
            ActionText = previousFault.ActionText;
            ShortText = previousFault.ShortText;
            LongText = previousFault.LongText;
        }

        /// <summary>
        /// Builds a fault from a cloud decode: universal faults keep the ids from their own
        /// payload, legacy ones take them from the response. Any text or id the response leaves
        /// empty is replaced by a fallback and forces IsTranslationComplete to false, whatever
        /// translationComplete was passed. FaultService.ProcessActiveFault only skips decoding for
        /// a stored record whose flag is true.
        /// </summary>
        public Fault(IFault fault, Cloud.Models.DecodeFaultResponse decodeResponse, bool translationComplete = true)
        {
            var updateTranslationState = false;

            Base = (BaseFault)fault;
            IsUniversalFault = fault.FaultType == FaultType.Universal;
            FaultKey = Xamarin.Forms.DependencyService.Get<IFaultService>().GetFaultKey(fault);
            if (IsUniversalFault)
            {
                FailureTypeId = ((UniversalFault)fault).FailureTypeId;
                ActionId = ((UniversalFault)fault).ActionId;
                ShortId = ((UniversalFault)fault).ShortId;
                LongId = ((UniversalFault)fault).LongId;
            }
            else
            {
                FailureTypeId = decodeResponse.FailureTypeId;
                ActionId = decodeResponse.ActionId;
                ShortId = decodeResponse.ShortDescriptionId;
                LongId = decodeResponse.LongDescriptionId;
            }
            IsTranslationComplete = translationComplete;
            // A raw FaultId of 0 is replaced by the response's FaultTypeId.
            FaultId = fault.FaultId != 0 ? fault.FaultId : decodeResponse.FaultTypeId;
            EnginePosition = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            TimeStamp = DateTime.SpecifyKind(fault.TimeStamp, DateTimeKind.Utc);
            IsActive = fault.IsActive;
            SoftwareVersion = FaultHelper.GetSoftwareVersionForFault(fault);

            // A universal payload can carry FailureTypeId 0, in which case the response value is
            // used.
            if (FailureTypeId == 0)
                FailureTypeId = decodeResponse.FailureTypeId;

            UniversalizedFaultId = decodeResponse.FaultTypeId;

            if (!String.IsNullOrEmpty(decodeResponse.Action))
            {
                ActionText = decodeResponse.Action;
            }
            else
            {
                updateTranslationState = true;
                ActionText = Globalization.Resx.AppResources.FaultCheckWithTechnicianForMoreInfo;
            }
            if (!String.IsNullOrEmpty(decodeResponse.FailureType))
            {
                FailureTypeText = decodeResponse.FailureType;
            }
            else
            {
                updateTranslationState = true;
                FailureTypeText = "";
            }
            if (!String.IsNullOrEmpty(decodeResponse.FaultType))
            {
                FaultTypeText = decodeResponse.FaultType;
            }
            else
            {
                updateTranslationState = true;
                FaultTypeText = "";
            }
            if (decodeResponse.FaultTypeId != 0)
            {
                FaultTypeId = decodeResponse.FaultTypeId;
            }
            else
            {
                updateTranslationState = true;
                FaultTypeId = 0;    
            }

            // Legacy faults fall back to the failure type text for the long description, while
            // universal ones go straight to the generic placeholder. For example, a legacy
            // response with an empty LongDescription and a FailureType of X gives a LongText of X,
            // and this step alone does not mark translation incomplete.
            if (!String.IsNullOrEmpty(decodeResponse.LongDescription))
            {
                LongText = decodeResponse.LongDescription;
            }
            else if (!String.IsNullOrEmpty(decodeResponse.FailureType) && !IsUniversalFault)
            {
                LongText = decodeResponse.FailureType;
            }
            else
            {
                updateTranslationState = true;
                LongText = Globalization.Resx.AppResources.FaultNoDetailedInfoAvailable;
            }

            // Short text falls back the same way: to the fault type text for legacy faults,
            // otherwise to a localized engine-fault label.
            if (!String.IsNullOrEmpty(decodeResponse.ShortDescription))
            {
                ShortText = decodeResponse.ShortDescription;
            }
            else if (!String.IsNullOrEmpty(decodeResponse.FaultType) && !IsUniversalFault)
            {
                ShortText = decodeResponse.FaultType;
            }
            else
            {
                updateTranslationState = true;
                ShortText = $"{Globalization.Resx.AppResources.Engine} {Globalization.Resx.AppResources.Fault}";
            }

            if (updateTranslationState)
            {
                IsTranslationComplete = false;
            }
        }
    }
}
