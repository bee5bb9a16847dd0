/*
 * Copies a stored fault record into the cloud FaultViewModel field by field. The only conversion
 * is the timestamp, which is sent as a tick count.
 */
using GenericDataAccess.Faults;
using RealmDAL.Models.Faults;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;

namespace VesselViewMobile.Cloud.V1.Mappers
{
    public static class FaultMapper
    {
        /// <summary>
        /// The fault must be a RealmFault, because its Id is read through an `as` cast without a
        /// null check. ProfileId and every other value come from the IRealmFault interface.
        /// </summary>
        public static FaultViewModel MapToFaultViewModel(this IRealmFault fault)
        {
            // UtcTicks counts 100-nanosecond intervals of the instant converted to UTC, so the
            // offset is not kept. For example, 10:00 at +02:00 and 08:00 at +00:00 on the same day
            // give the same number, and one second later adds 10,000,000.
            return new FaultViewModel
            {
                RealmId = (fault as RealmFault).Id,
                RealmBoatProfileId = fault.ProfileId,
                BaseFaultJSON = fault.BaseFaultJSON,
                SoftwareVersion = fault.SoftwareVersion,
                Timestamp = fault.TimeStamp.UtcTicks,
                EnginePosition = fault.EnginePosition,
                FaultId = fault.FaultId,
                FaultKey = fault.FaultKey,
                IsUniversalFault = fault.IsUniversalFault,
                FaultCount = fault.FaultCount,
                FaultTypeId = fault.FaultTypeId,
                FailureTypeId = fault.FailureTypeId,
                ActionId = fault.ActionId,
                ShortId = fault.ShortId,
                LongId = fault.LongId,
                FaultTypeText = fault.FaultTypeText,
                FailureTypeText = fault.FailureTypeText,
                ActionText = fault.ActionText,
                ShortText = fault.ShortText,
                LongText = fault.LongText,
                IsTranslationComplete = fault.IsTranslationComplete,
                IsSilenced = fault.IsSilenced,
                IsBlocked = fault.IsBlocked,
                IsDeleted = fault.IsDeleted,
                LastModifiedDate = fault.LastModifiedDate
            };
        }
    }
}
