/*
 * Implements the app's repository helper over Realm. It maps data-access interfaces to concrete
 * Realm model classes and answers reads, counts and date-range queries through short-lived
 * RealmRepository instances. For per-user reads it also returns records whose UserId is empty. The
 * migration half opens, copies, deletes and compacts one Realm file per model family, using three
 * RealmFactory configuration kinds: current, old and old-encrypted. The copy methods write the
 * current files from one of the old kinds and then record the "MigratedToNewEncrypted" property
 * once they finish.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using Realms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RealmDAL.Repository;
using System.Linq;
using GenericDataAccess.Checklist;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Dealer;
using RealmDAL.Models;
using RealmDAL.Models.Profile;
using RealmDAL.Models.Profile.Maintenance;
using RealmDAL.Models.Moments;
using RealmDAL.Models.Checklist;
using RealmDAL.Models.Performance;
using RealmDAL.Models.Faults;
using RealmDAL.Models.ConnectedModules;
using System.Linq.Expressions;
using RealmDAL.Models.Dealer;

[assembly: Dependency(typeof(RealmDAL.RealmRepositoryHelper))]

namespace RealmDAL
{
    /// <summary>
    /// Preserve keeps every member through linking, because the class is only reached through the
    /// Xamarin.Forms DependencyService registration above and never by a direct reference.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmRepositoryHelper : IRepositoryHelper
    {
        /// <summary>
        /// DependencyService builds the helper through this parameterless constructor, so a
        /// constructor that takes arguments would stop the registration from resolving.
        /// </summary>
        public RealmRepositoryHelper()
        {

        }

        #region IRepositoryHelper implementation

        public void RemoveAllProfileData()
        {
            // delete all fault data before removing profile data...
            new RealmRepository<RealmFault>().RemoveAll();

            // The profile, engine, maintenance-log and item-log tables are then emptied one after
            // another, each through its own repository instance.
            new RealmRepository<RealmBoatProfile>().RemoveAll();
            new RealmRepository<RealmEngineInfo>().RemoveAll();
            new RealmRepository<RealmMaintenanceLogEntry>().RemoveAll();
            new RealmRepository<RealmItemLogEntry>().RemoveAll();
        }
        
        public void RemoveAllPerformanceRuns()
        {
            // Only performance runs are removed here, and profile and fault data stay as they are.
            new RealmRepository<RealmPerformanceRun>().RemoveAll();
        }

        /// <summary>
        /// Chooses the Realm class by an exact match on typeof(T), so T must be one of the listed
        /// interfaces itself and not a concrete class or a derived interface. Any unmatched T
        /// returns null rather than an empty list, so callers have to check for null.
        /// </summary>
        public List<T> GetAllFromRepository<T>() where T : IDataObject
        {
            if (typeof(T) == typeof(IMaintenanceLogEntry))
            {
                // Each branch copies the whole table into a new List, so the result is a snapshot.
                // Cast<T> depends on the Realm class implementing the requested interface, and it
                // throws InvalidCastException as the list is built if that does not hold.
                return new List<T>(new RealmRepository<RealmMaintenanceLogEntry>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IMasterChecklist))
            {
                return new List<T>(new RealmRepository<RealmMasterChecklist>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IDeviceInfo))
            {
                return new List<T>(new RealmRepository<RealmDeviceInfo>().GetAll().Cast<T>());
            } 
            else if (typeof(T) == typeof(IRealmFault))
            {
                return new List<T>(new RealmRepository<RealmFault>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IMaintenanceItem))
            {
                return new List<T>(new RealmRepository<RealmMaintenanceItem>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IBoatProfile))
            {
                return new List<T>(new RealmRepository<RealmBoatProfile>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IFishMoment))
            {
                return new List<T>(new RealmRepository<RealmFishMoment>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IMoment))
            {
                // IMoment is mapped only to RealmGeoMoment here, so the other moment classes are
                // not returned for it, even though GetCountFromRepository sums all six moment
                // kinds for the same interface.
                return new List<T>(new RealmRepository<RealmGeoMoment>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IHazardMoment))
            {
                return new List<T>(new RealmRepository<RealmHazardMoment>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IPhotoMoment))
            {
                return new List<T>(new RealmRepository<RealmPhotoMoment>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(ISpeedMoment))
            {
                return new List<T>(new RealmRepository<RealmSpeedMoment>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IFuelMoment))
            {
                return new List<T>(new RealmRepository<RealmFuelMoment>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IDayChecklist))
            {
                return new List<T>(new RealmRepository<RealmDayChecklist>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IPerformanceRun))
            {
                return new List<T>(new RealmRepository<RealmPerformanceRun>().GetAll().Cast<T>());
            }
            else if (typeof(T) == typeof(IPreferredDealer))
            {
                return new List<T>(new RealmRepository<RealmPreferredDealer>().GetAll().Cast<T>());
            }

            // Reached for every T with no branch above.
            return null;
        }

        /// <summary>
        /// Per-user variant: a row matches when its UserId equals userId or is empty, so rows with
        /// an empty owner show up for every user. Soft-deleted rows (IsDeleted true) are left out
        /// unless includeDeletedRecords is set. An unmatched T returns null.
        /// </summary>
        public List<T> GetAllFromRepository<T>(string userId, bool includeDeletedRecords = false) where T : IDataObject, IOwnedSyncable
        {
            if (typeof(T) == typeof(IPreferredDealer))
            {
                // The owner test runs first, and the deletion filter is applied afterward on the
                // same query only when deleted rows are to be hidden.
                var query = new RealmRepository<RealmPreferredDealer>().FindBy(f => f.UserId == userId || f.UserId == "");
                // Example: with rows for owner "A" (live), "A" (deleted), "" (live) and "B"
                // (live), a call for "A" returns 2 rows by default and 3 with
                // includeDeletedRecords.
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IBoatProfile))
            {
                var query = new RealmRepository<RealmBoatProfile>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IEngineInfo))
            {
                var query = new RealmRepository<RealmEngineInfo>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            } 
            else if (typeof(T) == typeof(IMaintenanceLogEntry)) 
            {
                var query = new RealmRepository<RealmMaintenanceLogEntry>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IPerformanceRun))
            {
                var query = new RealmRepository<RealmPerformanceRun>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IMasterChecklist))
            {
                var query = new RealmRepository<RealmMasterChecklist>().FindBy(f => f.UserId == userId || f.UserId == "" && !f.Name.Equals("Pre-Departure") && !f.Name.Equals("Equipment") && !f.Name.Equals("Winterizing") && !f.Name.Equals("Aquatic Invasive Species Prevention"));
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IDayChecklist))
            {
                var query = new RealmRepository<RealmDayChecklist>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IFishMoment))
            {
                var query = new RealmRepository<RealmFishMoment>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IHazardMoment))
            {
                var query = new RealmRepository<RealmHazardMoment>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IMoment))
            {
                // As in the unfiltered overload, IMoment reads only RealmGeoMoment rows.
                var query = new RealmRepository<RealmGeoMoment>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IPhotoMoment))
            {
                var query = new RealmRepository<RealmPhotoMoment>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(ISpeedMoment))
            {
                var query = new RealmRepository<RealmSpeedMoment>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }
            else if (typeof(T) == typeof(IFuelMoment))
            {
                var query = new RealmRepository<RealmFuelMoment>().FindBy(f => f.UserId == userId || f.UserId == "");
                var result = includeDeletedRecords ? query.ToList() : query.Where(f => !f.IsDeleted).ToList();
                return new List<T>(result.Cast<T>());
            }            

            return null;
        }

        /// <summary>
        /// Counts rows that are not soft-deleted for the three supported interfaces, and throws
        /// NotImplementedException for any other T rather than returning 0.
        /// </summary>
        public int GetCountFromRepository<T>(string userId) where T : IDataObject
        {
            int count = 0;
            // IMoment adds up six separate moment tables. Example: 3 geo, 2 photo and 1 fish
            // moment owned by the user or by nobody, with none deleted, give 6.
            if (typeof(T) == typeof(IMoment))
            {
                count += new RealmRepository<RealmGeoMoment>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == ""));
                count += new RealmRepository<RealmPhotoMoment>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == ""));
                count += new RealmRepository<RealmFishMoment>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == ""));
                count += new RealmRepository<RealmSpeedMoment>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == ""));
                count += new RealmRepository<RealmHazardMoment>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == ""));
                count += new RealmRepository<RealmFuelMoment>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == ""));
                return count;
            } 
            else if (typeof(T) == typeof(IMaintenanceLogEntry))
            {
                // This branch filters only on IsDeleted, and the userId argument is not used in
                // it.
                count += new RealmRepository<RealmMaintenanceLogEntry>().GetAll().Count(mle => !mle.IsDeleted );
                return count;
            }
            else if (typeof(T) == typeof(IDayChecklist))
            {
                // A day checklist is counted only when it belongs to the user or to nobody, is not
                // deleted, and at least one of the items from GetItems() is checked. A checklist
                // whose items are all unchecked adds nothing.
                count += new RealmRepository<RealmDayChecklist>().GetAll().Count(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "")
                && m.GetItems().Any(i => i.Checked));
                return count;
            }

            throw new NotImplementedException("That type isn't yet supported by GetCountFromRepository.");
        }

        /// <summary>
        /// Looks up one object by key for four interfaces. The `as T` cast yields null when the
        /// found object does not implement T, and any other T also yields null.
        /// </summary>
        public T GetByKey<T>(string key) where T : class, IDataObject
        {
            if (typeof(T) == typeof(IMaintenanceLogEntry))
            {
                return new RealmRepository<RealmMaintenanceLogEntry>().FindByKey(key) as T;
            }
            else if (typeof(T) == typeof(IBoatProfile))
            {
                return new RealmRepository<RealmBoatProfile>().FindByKey(key) as T;
            }
            else if (typeof(T) == typeof(IPreferredDealer))
            {
                return new RealmRepository<RealmPreferredDealer>().FindByKey(key) as T;
            }
            else if (typeof(T) == typeof(IDeviceInfo))
            {
                // Device info is matched on its Id field with FindBy plus FirstOrDefault instead
                // of FindByKey, so a missing id gives null.
                return new RealmRepository<RealmDeviceInfo>().FindBy(di => di.Id == key).FirstOrDefault() as T;
            }

            return null;
        }

        /// <summary>
        /// Both ends of the range are inclusive: a moment stamped exactly at `end` is included. The
        /// list is grouped by moment type in the order fish, geo, hazard, photo, speed, fuel, and
        /// it is not sorted by time across types.
        /// </summary>
        public List<IMoment> GetSpanOfMoments(DateTimeOffset start, DateTimeOffset end, string userId)
        {
            var retVal = new List<IMoment>();
            // AddRange enumerates each query at once, so the returned list holds the matches as
            // they were at call time.
            retVal.AddRange(new RealmRepository<RealmFishMoment>().FindBy(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "") && m.TimeStamp >= start && m.TimeStamp <= end));
            retVal.AddRange(new RealmRepository<RealmGeoMoment>().FindBy(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "") && m.TimeStamp >= start && m.TimeStamp <= end));
            retVal.AddRange(new RealmRepository<RealmHazardMoment>().FindBy(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "") && m.TimeStamp >= start && m.TimeStamp <= end));
            retVal.AddRange(new RealmRepository<RealmPhotoMoment>().FindBy(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "") && m.TimeStamp >= start && m.TimeStamp <= end));
            retVal.AddRange(new RealmRepository<RealmSpeedMoment>().FindBy(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "") && m.TimeStamp >= start && m.TimeStamp <= end));
            retVal.AddRange(new RealmRepository<RealmFuelMoment>().FindBy(m => !m.IsDeleted && (m.UserId == userId || m.UserId == "") && m.TimeStamp >= start && m.TimeStamp <= end));
            return retVal;
        }

        public List<IMaintenanceLogEntry> GetSpanOfMaintenanceLogEntries(DateTimeOffset start, DateTimeOffset end, string userId)
        {
            List<IMaintenanceLogEntry> retVal = new List<IMaintenanceLogEntry>();
            // Matches on the deletion flag and the service date only, with the same inclusive
            // bounds as the other span queries.
            retVal.AddRange(new RealmRepository<RealmMaintenanceLogEntry>().FindBy(mle => !mle.IsDeleted && mle.DateOfService >= start && mle.DateOfService <= end).ToList<IMaintenanceLogEntry>());
            return retVal;
        }

        public List<IDayChecklist> GetSpanOfChecklists(DateTimeOffset start, DateTimeOffset end, string userId)
        {
            var retVal = new List<IDayChecklist>();
            // Inclusive on both Date bounds, with the usual rule of owner matching userId or
            // empty.
            retVal.AddRange(new RealmRepository<RealmDayChecklist>().FindBy(cl => !cl.IsDeleted && (cl.UserId == userId || cl.UserId == "") && cl.Date >= start && cl.Date <= end));
            return retVal;
        }

        public IMasterChecklist GetChecklistByName(string checklistName)
        {
            // Returns the first non-deleted master checklist whose name matches exactly, or null
            // if there is none. If several share a name, the one returned depends on the store's
            // order.
            return new RealmRepository<RealmMasterChecklist>().FindBy(n => n.Name == checklistName && !n.IsDeleted).FirstOrDefault();
        }

        /// <summary>
        /// Fills a fault's texts without marking it as changed.
        /// </summary>
        public void UpdateFaultTranslationsNoLastModifiedDate(IRealmFault fault, string baseFaultJson, int faultTypeId, int failureTypeId,
            int actionId, int shortId, int longId, string faultTypeText, string failureTypeText, string actionText,
            string shortText, string longText, bool isTranslationComplete)
        {
            (fault as RealmFault).UpdateFaultTranslationsNoLastModifiedDate(baseFaultJson, faultTypeId, failureTypeId, actionId, shortId, longId,
                faultTypeText, failureTypeText, actionText, shortText, longText, isTranslationComplete);
        }

        /// <summary>
        /// The same profile, fault key and engine position pick out the fault. includeDeleted
        /// decides whether a soft-deleted match may be returned. FirstOrDefault gives null when
        /// there is no match.
        /// </summary>
        public IRealmFault GetFault(string profileId, string faultKey, int enginePos, bool includeDeleted = false)
        {
            if (includeDeleted)
            {
                return new RealmRepository<RealmFault>().FindBy(f => f.ProfileId == profileId && f.FaultKey == faultKey && f.EnginePosition == enginePos).FirstOrDefault();
            }
            else
            {
                return new RealmRepository<RealmFault>().FindBy(f => f.ProfileId == profileId && f.FaultKey == faultKey && f.EnginePosition == enginePos && !f.IsDeleted).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the live profiles bound to the module id, newest LastModifiedDate first, so
        /// callers that take the first entry get the most recently changed profile.
        /// </summary>
        public List<IBoatProfile> GetProfilesForModuleId(string module)
        {
            return new List<IBoatProfile>(new RealmRepository<RealmBoatProfile>().FindBy(p => p.ModuleId == module && !p.IsDeleted).OrderByDescending(x => x.LastModifiedDate));
        }

        public string GetProperty(string key)
        {
            // The property calls below pass straight through to RealmProperty's static key/value
            // store, which is the store the migration methods use for their completion flag.
            return RealmProperty.GetProperty(key);
        }

        public void RemoveProperty(string key)
        {
            RealmProperty.RemoveProperty(key);
        }

        public void SetProperty(string key, string value)
        {
            RealmProperty.SetProperty(key, value);
        }

        public void SetMultipleProperties(Dictionary<string, string> properties)
        {
            // Hands the whole dictionary to RealmProperty in one call, not one SetProperty call
            // per entry.
            RealmProperty.SetMultipleProperties(properties);
        }
        #endregion IRepositoryHelper implementation

        #region Maintenance specific implementation

        /// <summary>
        /// Returns the maintenance entries for one engine of one profile. Deleted entries are
        /// included only when includeDeleted is true.
        /// </summary>
        public List<IMaintenanceLogEntry> GetMaintenanceForEngine(string profileId, int engineId, bool includeDeleted = false)
        {
            if (includeDeleted)
            {
                return new List<IMaintenanceLogEntry>(new RealmRepository<RealmMaintenanceLogEntry>().FindBy(e => e.ProfileId == profileId && e.EngineId == engineId));
            }
            else
            {
                return new List<IMaintenanceLogEntry>(new RealmRepository<RealmMaintenanceLogEntry>().FindBy(e => e.ProfileId == profileId && e.EngineId == engineId && !e.IsDeleted));
            }
           
        }

        #endregion Maintenance specific implementation

        #region Realm DB Migration

        /// <summary>
        /// Opening a Realm with a configuration runs any migration that configuration needs, and
        /// disposing at once releases the file. The calls below make every current-format file
        /// reach its current schema before normal use. Only RealmFishMoment's configuration is
        /// opened for the moment types.
        /// </summary>
        public void ForceMigration()
        {
            var masterChecklistRealm = RealmFactory.GetConfiguration(typeof(RealmMasterChecklist));
            Realm.GetInstance(masterChecklistRealm).Dispose();

            var dayChecklistRealm = RealmFactory.GetConfiguration(typeof(RealmDayChecklist));
            Realm.GetInstance(dayChecklistRealm).Dispose();

            var propertyRealm = RealmFactory.GetConfiguration(typeof(RealmProperty));
            Realm.GetInstance(propertyRealm).Dispose();

            var momentRealm = RealmFactory.GetConfiguration(typeof(RealmFishMoment));
            Realm.GetInstance(momentRealm).Dispose();

            var profileRealm = RealmFactory.GetConfiguration(typeof(RealmBoatProfile));
            Realm.GetInstance(profileRealm).Dispose();

            var moduleRealm = RealmFactory.GetConfiguration(typeof(RealmModuleData));
            Realm.GetInstance(moduleRealm).Dispose();

            var maintenanceRealm = RealmFactory.GetConfiguration(typeof(RealmMaintenanceLogEntry));
            Realm.GetInstance(maintenanceRealm).Dispose();

            var deviceInfoRealm = RealmFactory.GetConfiguration(typeof(RealmDeviceInfo));
            Realm.GetInstance(deviceInfoRealm).Dispose();

            var performanceRealm = RealmFactory.GetConfiguration(typeof(RealmPerformanceRun));
            Realm.GetInstance(performanceRealm).Dispose();

            var dealerRealm = RealmFactory.GetConfiguration(typeof(RealmPreferredDealer));
            Realm.GetInstance(dealerRealm).Dispose();

            var faultRealm = RealmFactory.GetConfiguration(typeof(RealmFault));
            Realm.GetInstance(faultRealm).Dispose();
        }

        /// <summary>
        /// Does the same open-and-dispose pass over the old encrypted configurations, so those
        /// files match the schema that later copy steps read.
        /// </summary>
        public void ForceOldEncryptedMigration()
        {
            var masterChecklistRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmMasterChecklist));
            Realm.GetInstance(masterChecklistRealm).Dispose();

            var dayChecklistRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmDayChecklist));
            Realm.GetInstance(dayChecklistRealm).Dispose();

            var propertyRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmProperty));
            Realm.GetInstance(propertyRealm).Dispose();

            var momentRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmFishMoment));
            Realm.GetInstance(momentRealm).Dispose();

            var profileRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmBoatProfile));
            Realm.GetInstance(profileRealm).Dispose();

            var moduleRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmModuleData));
            Realm.GetInstance(moduleRealm).Dispose();

            var maintenanceRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmMaintenanceLogEntry));
            Realm.GetInstance(maintenanceRealm).Dispose();

            var deviceInfoRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmDeviceInfo));
            Realm.GetInstance(deviceInfoRealm).Dispose();

            var performanceRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmPerformanceRun));
            Realm.GetInstance(performanceRealm).Dispose();

            var dealerRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmPreferredDealer));
            Realm.GetInstance(dealerRealm).Dispose();

            var faultRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmFault));
            Realm.GetInstance(faultRealm).Dispose();
        }

        /// <summary>
        /// Does the same pass over the old unencrypted configurations and then opens the three
        /// fault Realms returned by RealmFactory's MigrateOld*Faults methods.
        /// </summary>
        public void ForceOldMigration() 
        {
            var masterChecklistRealm = RealmFactory.GetOldConfiguration(typeof(RealmMasterChecklist));
            Realm.GetInstance(masterChecklistRealm).Dispose();

            var dayChecklistRealm = RealmFactory.GetOldConfiguration(typeof(RealmDayChecklist));
            Realm.GetInstance(dayChecklistRealm).Dispose();

            var propertyRealm = RealmFactory.GetOldConfiguration(typeof(RealmProperty));
            Realm.GetInstance(propertyRealm).Dispose();

            var momentRealm = RealmFactory.GetOldConfiguration(typeof(RealmFishMoment));
            Realm.GetInstance(momentRealm).Dispose();

            var profileRealm = RealmFactory.GetOldConfiguration(typeof(RealmBoatProfile));
            Realm.GetInstance(profileRealm).Dispose();

            var moduleRealm = RealmFactory.GetOldConfiguration(typeof(RealmModuleData));
            Realm.GetInstance(moduleRealm).Dispose();

            var maintenanceRealm = RealmFactory.GetOldConfiguration(typeof(RealmMaintenanceLogEntry));
            Realm.GetInstance(maintenanceRealm).Dispose();

            var deviceInfoRealm = RealmFactory.GetOldConfiguration(typeof(RealmDeviceInfo));
            Realm.GetInstance(deviceInfoRealm).Dispose();

            var performanceRealm = RealmFactory.GetOldConfiguration(typeof(RealmPerformanceRun));
            Realm.GetInstance(performanceRealm).Dispose();

            var dealerRealm = RealmFactory.GetOldConfiguration(typeof(RealmPreferredDealer));
            Realm.GetInstance(dealerRealm).Dispose();
            
            var faultRealm = RealmFactory.GetOldConfiguration(typeof(RealmFault));
            Realm.GetInstance(faultRealm).Dispose();

            // The saved, blocked and silenced fault Realms come from RealmFactory methods rather
            // than type-based configurations. DeleteOldFaultRealms later opens the same three
            // configurations to remove them.
            var savedFaultRealm = RealmFactory.MigrateOldSavedFaults();
            Realm.GetInstance(savedFaultRealm).Dispose();

            var blockedFaultRealm = RealmFactory.MigrateOldBlockedFaults();
            Realm.GetInstance(blockedFaultRealm).Dispose();

            var silencedFaultRealm = RealmFactory.MigrateOldSilencedFaults();
            Realm.GetInstance(silencedFaultRealm).Dispose();
        }

        /// <summary>
        /// Copies each old unencrypted Realm into its current configuration through CopyData, which
        /// also deletes each old file afterward. After that the extra fault Realms are removed and
        /// the completion flag is written.
        /// </summary>
        public void CopyToEncryptedRealms()
        {
            var propertyOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmProperty));
            var propertyNewRealm = RealmFactory.GetConfiguration(typeof(RealmProperty));
            // The property Realm is copied first, so when the completion flag is written at the
            // end it goes into the new property file.
            CopyData(propertyOldRealm, propertyNewRealm);

            var masterChecklistOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmMasterChecklist));
            var masterChecklistNewRealm = RealmFactory.GetConfiguration(typeof(RealmMasterChecklist));
            CopyData(masterChecklistOldRealm, masterChecklistNewRealm);

            var dayChecklistOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmDayChecklist));
            var dayChecklistNewRealm = RealmFactory.GetConfiguration(typeof(RealmDayChecklist));
            CopyData(dayChecklistOldRealm, dayChecklistNewRealm);

            var momentOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmFishMoment));
            var momentNewRealm = RealmFactory.GetConfiguration(typeof(RealmFishMoment));
            CopyData(momentOldRealm, momentNewRealm);

            var profileOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmBoatProfile));
            var profileNewRealm = RealmFactory.GetConfiguration(typeof(RealmBoatProfile));
            CopyData(profileOldRealm, profileNewRealm);

            var moduleOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmModuleData));
            var moduleNewRealm = RealmFactory.GetConfiguration(typeof(RealmModuleData));
            CopyData(moduleOldRealm, moduleNewRealm);

            var maintenanceOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmMaintenanceLogEntry));
            var maintenanceNewRealm = RealmFactory.GetConfiguration(typeof(RealmMaintenanceLogEntry));
            CopyData(maintenanceOldRealm, maintenanceNewRealm);

            var deviceInfoOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmDeviceInfo));
            var deviceInfoNewRealm = RealmFactory.GetConfiguration(typeof(RealmDeviceInfo));
            CopyData(deviceInfoOldRealm, deviceInfoNewRealm);
            
            var performanceOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmPerformanceRun));
            var performanceNewRealm = RealmFactory.GetConfiguration(typeof(RealmPerformanceRun));
            CopyData(performanceOldRealm, performanceNewRealm);

            var dealerOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmPreferredDealer));
            var dealerNewRealm = RealmFactory.GetConfiguration(typeof(RealmPreferredDealer));
            CopyData(dealerOldRealm, dealerNewRealm);
            
            var faultOldRealm = RealmFactory.GetOldConfiguration(typeof(RealmFault));
            var faultNewRealm = RealmFactory.GetConfiguration(typeof(RealmFault));
            CopyData(faultOldRealm, faultNewRealm);
            
            // The saved, blocked and silenced fault Realms are not copied. They are only deleted,
            // after the main fault Realm has been copied.
            DeleteOldFaultRealms();
            
            // mark migration complete
            DependencyService.Get<IRepositoryHelper>().SetProperty("MigratedToNewEncrypted", "true");
        }

        /// <summary>
        /// Performs the same copy sequence, starting from the old encrypted configurations. It does
        /// not delete the extra fault Realms, but it writes the same "MigratedToNewEncrypted" flag.
        /// </summary>
        public void CopyToNewEncryptedRealms()
        {
            var propertyOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmProperty));
            var propertyNewRealm = RealmFactory.GetConfiguration(typeof(RealmProperty));
            CopyData(propertyOldEncRealm, propertyNewRealm);

            var masterChecklistOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmMasterChecklist));
            var masterChecklistNewRealm = RealmFactory.GetConfiguration(typeof(RealmMasterChecklist));
            CopyData(masterChecklistOldEncRealm, masterChecklistNewRealm);

            var dayChecklistOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmDayChecklist));
            var dayChecklistNewRealm = RealmFactory.GetConfiguration(typeof(RealmDayChecklist));
            CopyData(dayChecklistOldEncRealm, dayChecklistNewRealm);

            var momentOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmFishMoment));
            var momentNewRealm = RealmFactory.GetConfiguration(typeof(RealmFishMoment));
            CopyData(momentOldEncRealm, momentNewRealm);

            var profileOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmBoatProfile));
            var profileNewRealm = RealmFactory.GetConfiguration(typeof(RealmBoatProfile));
            CopyData(profileOldEncRealm, profileNewRealm);

            var moduleOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmModuleData));
            var moduleNewRealm = RealmFactory.GetConfiguration(typeof(RealmModuleData));
            CopyData(moduleOldEncRealm, moduleNewRealm);

            var maintenanceOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmMaintenanceLogEntry));
            var maintenanceNewRealm = RealmFactory.GetConfiguration(typeof(RealmMaintenanceLogEntry));
            CopyData(maintenanceOldEncRealm, maintenanceNewRealm);

            var deviceInfoOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmDeviceInfo));
            var deviceInfoNewRealm = RealmFactory.GetConfiguration(typeof(RealmDeviceInfo));
            CopyData(deviceInfoOldEncRealm, deviceInfoNewRealm);

            var performanceOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmPerformanceRun));
            var performanceNewRealm = RealmFactory.GetConfiguration(typeof(RealmPerformanceRun));
            CopyData(performanceOldEncRealm, performanceNewRealm);

            var dealerOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmPreferredDealer));
            var dealerNewRealm = RealmFactory.GetConfiguration(typeof(RealmPreferredDealer));
            CopyData(dealerOldEncRealm, dealerNewRealm);

            var faultOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmFault));
            var faultNewRealm = RealmFactory.GetConfiguration(typeof(RealmFault));
            CopyData(faultOldEncRealm, faultNewRealm);
            
            // mark migration complete
            DependencyService.Get<IRepositoryHelper>().SetProperty("MigratedToNewEncrypted", "true");
        }

        /// <summary>
        /// Copies only the old encrypted property Realm into the current one. Any exception is
        /// ignored, so a caller cannot tell whether the copy happened.
        /// </summary>
        public void CopyOldEncryptedPropertiesRealm()
        {
            try
            {
                RealmConfiguration propertyOldEncRealm = RealmFactory.GetOldEncryptedConfiguration(typeof(RealmProperty));
                RealmConfiguration propertyNewRealm = RealmFactory.GetConfiguration(typeof(RealmProperty));
                CopyData(propertyOldEncRealm, propertyNewRealm);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a copy of the old Realm to the path and with the settings of newConfig. The
        /// finally block disposes and deletes the old file whether the copy succeeded or threw, and
        /// copy exceptions are ignored.
        /// </summary>
        public void CopyData(RealmConfiguration oldConfig, RealmConfiguration newConfig)
        {
            Realm oldRealm = Realm.GetInstance(oldConfig);
            try
            {
                oldRealm?.WriteCopy(newConfig);
            }
            catch (Exception)
            {
            }
            finally
            {
                TryDeleteRealm(oldConfig, oldRealm);
            }
        }

        /// <summary>
        /// Disposes the instance and then deletes the file for the configuration. Any exception is
        /// ignored, so a failed delete leaves the old file in place without stopping the caller.
        /// </summary>
        private void TryDeleteRealm(RealmConfiguration oldConfig, Realm oldRealm)
        {
            //dispose of the Realms before deleting so we don't get a crash
            try
            {
                oldRealm?.Dispose();
                Realm.DeleteRealm(oldConfig);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes every old unencrypted file and then the extra fault Realms. There is no try
        /// block, so an exception from any DeleteRealm call stops the remaining deletions and
        /// reaches the caller.
        /// </summary>
        public void DeleteOldRealms()
        {
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmMasterChecklist)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmDayChecklist)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmProperty)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmFishMoment)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmBoatProfile)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmModuleData)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmMaintenanceLogEntry)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmDeviceInfo)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmPerformanceRun)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmPreferredDealer)));
            Realm.DeleteRealm(RealmFactory.GetOldConfiguration(typeof(RealmFault)));
            DeleteOldFaultRealms();
        }

        /// <summary>
        /// Deletes the old encrypted files for the same eleven types, and an exception here
        /// likewise stops the remaining deletions. The extra fault Realms are not touched.
        /// </summary>
        public void DeleteOldEncryptedRealms()
        {
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmMasterChecklist)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmDayChecklist)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmProperty)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmFishMoment)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmBoatProfile)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmModuleData)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmMaintenanceLogEntry)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmDeviceInfo)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmPerformanceRun)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmPreferredDealer)));
            Realm.DeleteRealm(RealmFactory.GetOldEncryptedConfiguration(typeof(RealmFault)));
        }

        /// <summary>
        /// Each fault Realm is opened only to get its Config, then disposed, then deleted.
        /// Exceptions from opening escape, while exceptions during dispose and delete are ignored.
        /// The first failure inside the try skips the Realms after it.
        /// </summary>
        public void DeleteOldFaultRealms()
        {
            // these Realms have already been migrated out of the old default directory
            // in a previous step, so delete from the new directory.
            Realm savedFaultRealm = Realm.GetInstance(RealmFactory.MigrateOldSavedFaults());
            Realm blockedFaultRealm = Realm.GetInstance(RealmFactory.MigrateOldBlockedFaults());
            Realm silencedFaultRealm = Realm.GetInstance(RealmFactory.MigrateOldSilencedFaults());
            try
            {
                savedFaultRealm.Dispose();
                // Config is read after Dispose, and DeleteRealm runs only after this instance is
                // closed.
                Realm.DeleteRealm(savedFaultRealm.Config);

                blockedFaultRealm.Dispose();
                Realm.DeleteRealm(blockedFaultRealm.Config);

                silencedFaultRealm.Dispose();
                Realm.DeleteRealm(silencedFaultRealm.Config);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Compacts each current-format Realm file in turn to reclaim unused space. The result each
        /// Realm.Compact call returns is ignored.
        /// </summary>
        public void Compact()
        {
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmMasterChecklist)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmDayChecklist)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmProperty)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmFishMoment)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmBoatProfile)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmModuleData)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmMaintenanceLogEntry)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmDeviceInfo)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmPerformanceRun)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmPreferredDealer)));
            Realm.Compact(RealmFactory.GetConfiguration(typeof(RealmFault)));
        }

        #endregion Realm DB Migration

    }
}
