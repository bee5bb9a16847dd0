/*
 * Reads records of the local store by type, key, owner or date span. Keeps string properties by
 * key, and moves the store files forward and compacts them. The owner-filtered read skips
 * soft-deleted records unless asked, because a delete only marks a record.
 */
using System;
using System.Collections.Generic;
using GenericDataAccess.Checklist;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;

namespace GenericDataAccess
{
    /// <summary>
    /// Reads the local store, keeps the app's string properties and moves the store files forward
    /// at start-up.
    /// </summary>
    public interface IRepositoryHelper
    {
        void RemoveAllProfileData();
        List<T> GetAllFromRepository<T>() where T : IDataObject;
        /// <summary>
        /// Set includeDeletedRecords to also get records whose IsDeleted flag is set.
        /// </summary>
        List<T> GetAllFromRepository<T>(string userId, bool includeDeletedRecords = false) where T : IDataObject, IOwnedSyncable;
        T GetByKey<T>(string key) where T : class, IDataObject;
        IMasterChecklist GetChecklistByName(string checklistName);
        /// <summary>
        /// The profile, the fault key and the engine position together pick the fault.
        /// </summary>
        IRealmFault GetFault(string profileId, string faultKey, int enginePos, bool includeDeleted = false);
        List<IBoatProfile> GetProfilesForModuleId(string module);
        List<IMaintenanceLogEntry> GetMaintenanceForEngine(string profileId, int engineId, bool includeDeleted = false);
        /// <summary>
        /// Each span read returns the given user's records dated between start and end.
        /// </summary>
        List<IMoment> GetSpanOfMoments(DateTimeOffset start, DateTimeOffset end, string userId);
        List<IMaintenanceLogEntry> GetSpanOfMaintenanceLogEntries(DateTimeOffset start, DateTimeOffset end, string userId);
        List<IDayChecklist> GetSpanOfChecklists(DateTimeOffset start, DateTimeOffset end, string userId);

        /// <summary>
        /// Fills the fault's texts without stamping it as changed, for faults carried over from an
        /// older store.
        /// </summary>
        void UpdateFaultTranslationsNoLastModifiedDate(IRealmFault fault, string baseFaultJson, int faultTypeId, int failureTypeId,
            int actionId, int shortId, int longId, string faultTypeText, string failureTypeText, string actionText,
            string shortText, string longText, bool isTranslationComplete);

        string GetProperty(string key);
        void SetProperty(string key, string value);
        void RemoveProperty(string key);
        /// <summary>
        /// Sets several string properties in one call, from each key to its value.
        /// </summary>
        void SetMultipleProperties(Dictionary<string, string> properties);

        /// <summary>
        /// These steps carry the store files forward: migrations, copies into encrypted stores,
        /// removal of old stores, and compaction.
        /// </summary>
        void ForceMigration();
        void ForceOldMigration();
        void ForceOldEncryptedMigration();
        void CopyToEncryptedRealms();
        void CopyToNewEncryptedRealms();
        void CopyOldEncryptedPropertiesRealm();
        void DeleteOldRealms();
        void DeleteOldEncryptedRealms();
        void Compact();
    }
}
