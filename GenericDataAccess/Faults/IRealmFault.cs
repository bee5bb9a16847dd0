/*
 * An engine fault recorded against a boat profile, with its stored JSON form, its text ids and
 * translated texts, a count, and silenced and blocked flags. Every change goes through a method
 * below. The count, silencing and blocking methods each have a twin suffixed NoLastModifiedDate.
 */
using System;
using GenericDataAccess.Profile;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;

namespace GenericDataAccess.Faults
{
    /// <summary>
    /// An engine fault seen on a profile, counted each time it comes again, with its texts.
    /// </summary>
    public interface IRealmFault : IDataObject, IDatedSyncable, IUntrackedSyncable, IBoatProfileCloud
    {
        string Id { get; }
        string ProfileId { get; }
        /// <summary>
        /// This is the fault's stored JSON form. For faults kept by older versions,
        /// FaultMigrationHelper rebuilds it from the key, the engine and the text numbers.
        /// </summary>
        string BaseFaultJSON { get; }
        /// <summary>
        /// Keys read like "2101-3" or "2101-Legacy". FaultMigrationHelper.GetFaultId takes the part
        /// before the '-' as the fault id, which is 2101 here.
        /// </summary>
        string FaultKey { get; }
        int FaultId { get; }
        bool IsUniversalFault { get; }
        string SoftwareVersion { get; }
        int EnginePosition { get; }
        DateTimeOffset TimeStamp { get; }
        int FaultCount { get; }
        int FaultTypeId { get; }
        int FailureTypeId { get; }
        int ActionId { get; }
        int ShortId { get; }
        int LongId { get; }
        string FaultTypeText { get; }
        string FailureTypeText { get; }
        string ActionText { get; }
        string ShortText { get; }
        string LongText { get; }
        bool IsTranslationComplete { get; }
        bool IsSilenced { get; }
        bool IsBlocked { get; }

        void IncreaseCount(DateTimeOffset timeStamp);
        void IncreaseCountWithNoLastModifiedDate(DateTimeOffset timeStamp);
        void SetIsSilenced(bool value);
        void SetIsSilencedNoLastModifiedDate(bool value);
        void SetIsBlocked(bool value);
        void SetIsBlockedNoLastModifiedDate(bool value);
        void UpdateFaultTranslations(string baseFaultJson, int faultTypeId, int failureTypeId, int actionId, int shortId, int longId,
            string faultTypeText, string failureTypeText, string actionText, string shortText, string longText, bool isTranslationComplete);
        void SetDataFromCloud(string userId, FaultViewModel data);
    }
}
