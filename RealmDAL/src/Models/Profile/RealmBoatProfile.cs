/*
 * Stores one boat profile as a Realm object: identity, fuel figures, engine count, setup state,
 * sharing fields and sync bookkeeping. It also looks up related engine, fault and module records
 * whose ProfileId matches its Id. Each Set* method changes a field inside a Realm write
 * transaction, and most also stamp LastModifiedDate with the current UTC ticks and clear IsSynced
 * so the change counts as pending upload. SetDataFromCloud fills the record from a cloud view
 * model, marks it synced and creates or updates its module data. Remove hard-deletes the profile
 * and its child records, while SetIsDeleted(true) flags the profile and its children as deleted
 * and unsynced.
 */
using GenericDataAccess;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;
using RealmDAL.Models.Faults;
using RealmDAL.Models.Moments;
using RealmDAL.Models.Performance;
using RealmDAL.Models.Profile.Maintenance;
using RealmDAL.Repository;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;

namespace RealmDAL.Models.Profile
{
    /// <summary>
    /// Realm's Explicit attribute keeps this class out of the default schema, so it is only stored
    /// by a Realm whose configuration names it.
    /// </summary>
    [Explicit]
    public class RealmBoatProfile : RealmObject, IBoatProfile, IDatedSyncable, IUntrackedSyncable, IOwnedSyncable
    {
        /// <summary>
        /// Primary key, and the value child records store in ProfileId or RealmBoatProfileId. Save
        /// fills it with a new GUID when it is null or empty, while SetDataFromCloud only fills it
        /// from data.RealmId when it is null.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        /// <summary>
        /// SetDataFromCloud overwrites this from the cloud field ModuleAddress.
        /// </summary>
        public string ModuleId { get; set; }
        public string BoatName { get; set; }
        public string HIN { get; set; }

        /// <summary>
        /// On a managed object, Realm allows these properties to be changed only inside a write
        /// transaction, which is why the matching Set* methods wrap each assignment in Realm.Write.
        /// </summary>
        public double FuelOnboard { get; set; }
        public double FuelRemaining { get; set; }
        public double FuelUsed { get; set; }
        public double OfflineFuel { get; set; }
        public bool FuelUsedResetPending { get; set; }
        public bool IsOfflineFuelAdded { get; set; }
        public double AverageFuelFlow { get; set; }
        public double FuelTankCapacity { get; set; }
        public int NumberOfEngines { get; set; }

        public bool IsSetupComplete { get; set; }
        /// <summary>
        /// Neither SetDataFromCloud nor any date-stamping setter writes this, so it only changes
        /// through SetLastConnection.
        /// </summary>
        public DateTimeOffset LastConnection { get; set; }

        /// <summary>
        /// Returns the first engine record matching both this profile's Id and engineId, or null
        /// when there is none; if duplicates exist, the repository's result order decides which one
        /// comes back.
        /// </summary>
        public IEngineInfo GetEngineInfo(int engineId)
        {
            var repo = new RealmRepository<RealmEngineInfo>();
            return repo.FindBy(ei => ei.ProfileId == Id && ei.EngineId == engineId).FirstOrDefault();
        }

        /// <summary>
        /// Each read runs a new query and copies the results into a fresh list, so adding to or
        /// removing from the returned list does not change what is stored.
        /// </summary>
        public List<IRealmFault> Faults
        {
            get
            {
                var repo = new RealmRepository<RealmFault>();
                return new List<IRealmFault>(repo.FindBy(f => f.ProfileId == Id));
            }
        }

        /// <summary>
        /// Same query as Faults, narrowed to records with IsBlocked set.
        /// </summary>
        public List<IRealmFault> BlockedFaults
        {
            get
            {
                var repo = new RealmRepository<RealmFault>();
                return new List<IRealmFault>(repo.FindBy(f => f.ProfileId == Id && f.IsBlocked));
            }
        }

        /// <summary>
        /// Queried on every read and null when no module record points at this Id; SetDataFromCloud
        /// uses that null to choose between creating and updating.
        /// </summary>
        public IModuleData ModuleData
        {
            get
            {
                var repo = new RealmRepository<RealmModuleData>();
                return repo.FindBy(md => md.ProfileId == Id).FirstOrDefault();
            }
        }

        /// <summary>
        /// True as soon as one engine record of this profile has Runtime above zero; a profile with
        /// no engine records gives false.
        /// </summary>
        public bool HasAnyNonZeroRuntime
        {
            get
            {
                var engineRepo = new RealmRepository<RealmDAL.Models.Profile.RealmEngineInfo>();

                return engineRepo
                    .FindBy(ei => ei.ProfileId == Id)
                    .Any(eng => eng.Runtime > 0);
            }
        }

        /*
         * Data from the HelmStatus
         */
        public string ActiveSensors { get; set; }

        /*
         * Data from the BoatHouse
         */
        public string BoatHouseBulletinData { get; set; }
        public double BoatHouseBulletinTopSpeed { get; set; }
        public int BoatHouseBulletinTopSpeedRPM { get; set; }


        /// <summary>
        /// A newly built profile starts with one engine until a setter or the cloud data says
        /// otherwise.
        /// </summary>
        public RealmBoatProfile()
        {
            NumberOfEngines = 1;
        }

        /// <summary>
        /// Created lazily by Save or Remove and then reused for later calls on the same instance.
        /// </summary>
        private RealmRepository<RealmBoatProfile> _repo;

        public void Save()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmBoatProfile>();

            // The Id must exist before saving because it is the primary key; an empty string is
            // replaced just as null is.
            if (string.IsNullOrEmpty(Id))
                Id = Guid.NewGuid().ToString();

            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmBoatProfile>();

            // This will be cascading down to the child records as they are really owned by this profile.
            var maintRepo = new RealmRepository<RealmMaintenanceLogEntry>();
            // Children are removed first because the filters read this.Id; once _repo.Remove(this)
            // runs, the profile is no longer valid in Realm and its Id can no longer be read.
            foreach (var logEntry in maintRepo.FindBy(f => f.ProfileId == this.Id))
                logEntry.Remove();

            var engInfoRepo = new RealmRepository<RealmEngineInfo>();
            foreach (var engine in engInfoRepo.FindBy(f => f.ProfileId == this.Id))
                engine.Remove();

            var moduleRepo = new RealmRepository<RealmModuleData>();
            foreach (var module in moduleRepo.FindBy(f => f.ProfileId == this.Id))
                module.Remove();

            var perfRepo = new RealmRepository<RealmPerformanceRun>();
            foreach (var run in perfRepo.FindBy(f => f.ProfileId == this.Id))
                run.Remove();

            var fuelMomentRepo = new RealmRepository<RealmFuelMoment>();
            // Fuel moments point at the profile through RealmBoatProfileId rather than ProfileId.
            foreach (var moment in fuelMomentRepo.FindBy(f => f.RealmBoatProfileId == this.Id))
                moment.Remove();

            _repo.Remove(this);
        }

        public void SetActiveSensors(string activeSensors)
        {
            // Realm is null on an object that has not been saved into a Realm yet, so this and the
            // other Set* methods need the profile to be managed, for example after Save.
            Realm.Write(() =>
            {
                ActiveSensors = activeSensors;

                // Set the Date Properties
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                // Clearing IsSynced marks the profile as changed locally and not yet sent.
                IsSynced = false;
            });
        }

        public void SetBoatHouseBulletinData(string bulletinData, double topSpeed, int topSpeedRPM)
        {
            Realm.Write(() =>
            {
                BoatHouseBulletinData = bulletinData;
                BoatHouseBulletinTopSpeed = topSpeed;
                BoatHouseBulletinTopSpeedRPM = topSpeedRPM;

                // Ticks count 100-nanosecond steps since 0001-01-01 in UTC, so a later change
                // always yields a larger value.
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }
        public void SetFuelOnboard(double fuel)
        {
            Realm.Write(() =>
            {
                FuelOnboard = fuel;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetFuelRemaining(double fuel)
        {
            Realm.Write(() =>
            {
                FuelRemaining = fuel;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetFuelUsed(double fuel)
        {
            Realm.Write(() =>
            {
                FuelUsed = fuel;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetOfflineFuel(double fuel)
        {
            Realm.Write(() =>
            {
                OfflineFuel = fuel;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetFuelUsedResetPending(bool resetPending)
        {
            Realm.Write(() =>
            {
                FuelUsedResetPending = resetPending;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetOfflineFuelAdded(bool fuelAdded)
        {
            Realm.Write(() =>
            {
                IsOfflineFuelAdded = fuelAdded;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetAverageFuelFlow(double fuelFlow)
        {
            Realm.Write(() =>
            {
                AverageFuelFlow = fuelFlow;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetBoatName(string name)
        {
            Realm.Write(() =>
            {
                BoatName = name;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetNumberOfEngines(int engines)
        {
            Realm.Write(() =>
            {
                NumberOfEngines = engines;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetModuleId(string moduleId)
        {
            Realm.Write(() =>
            {
                ModuleId = moduleId;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        /// <summary>
        /// Once IsSetupComplete is true, later calls do nothing: false then true writes true, but
        /// true then false is ignored. Unlike most setters, it neither stamps LastModifiedDate nor
        /// clears IsSynced.
        /// </summary>
        public void SetSetupComplete(bool value)
        {
            if (IsSetupComplete != true)
            {
                Realm.Write(() =>
                {
                    IsSetupComplete = value;
                });
            }
        }

        /// <summary>
        /// Writes only the timestamp; the record is not marked as changed for sync.
        /// </summary>
        public void SetLastConnection(DateTimeOffset timestamp)
        {
            Realm.Write(() =>
            {
                LastConnection = timestamp;
            });
        }
        /// <summary>
        /// Unlike the other fuel setters, this one leaves LastModifiedDate and IsSynced untouched.
        /// </summary>
        public void SetFuelTankCapacity(double value)
        {
            Realm.Write(() =>
            {
                FuelTankCapacity = value;
            });
        }

        /*
         * Legacy code for Sharing.
         */

        /// <summary>
        /// Gets or sets the cloud id.
        /// This is the BoatProfile.Id.
        /// The RealmId of the cloud object will be the Id of this BoatProfile
        /// </summary>
        /// <value>The cloud id.</value>
        public string CloudId { get; set; }

        /// <summary>
        /// CloudId holds the cloud record's own Id, which SetDataFromCloud takes from data.Id. The
        /// primary key Id comes from data.RealmId instead.
        /// </summary>
        public void SetCloudId(string value)
        {
            Realm.Write(() =>
            {
                CloudId = value;
            });
        }


        public string ShareCode { get; set; }
        /// <summary>
        /// Plain write with no sync stamping, as with SetCloudId and SetIsShared.
        /// </summary>
        public void SetShareCode(string value)
        {
            Realm.Write(() =>
            {
                ShareCode = value;
            });
        }

        public bool IsShared { get; set; }
        public void SetIsShared(bool value)
        {
            Realm.Write(() =>
            {
                IsShared = value;
            });
        }


        /*
         * New base methods for IDatedSyncable
         */
        public void SetDataFromCloud(string userId, BoatProfileViewModel data)
        {
            // A managed profile must be changed inside a write transaction, while an unmanaged one
            // takes plain property sets; both branches copy the same fields. IsSynced is set to
            // true and LastModifiedDate is taken from the cloud data rather than the clock, so the
            // copy does not look like a local change.
            if (this.Realm != null)
            {
                Realm.Write(() =>
                {
                    // An existing local Id is kept, so only a new, empty record takes the cloud's
                    // RealmId.
                    if (Id == null)
                        Id = data.RealmId;
                    UserId = userId;

                    ModuleId = data.ModuleAddress;
                    HIN = data.HIN;
                    ShareCode = data.ShareCode;
                    BoatName = data.BoatName;
                    FuelOnboard = data.FuelOnBoard;
                    FuelRemaining = data.FuelRemaining;
                    OfflineFuel = data.OfflineFuel;
                    AverageFuelFlow = data.AverageFuelFlow;
                    FuelUsed = data.FuelUsed;
                    FuelUsedResetPending = data.FuelUsedResetPending;
                    IsOfflineFuelAdded = data.IsOfflineFuelAdded;
                    FuelTankCapacity = data.FuelTankCapacity;
                    NumberOfEngines = data.NumberOfEngines;
                    ActiveSensors = data.ActiveSensors;
                    BoatHouseBulletinData = data.BoatHouseBulletinData;
                    BoatHouseBulletinTopSpeed = data.BoatHouseBulletinTopSpeed;
                    BoatHouseBulletinTopSpeedRPM = data.BoatHouseBulletinTopSpeedRPM;
                    IsSetupComplete = data.IsSetupComplete;
                    IsShared = data.IsShared;
                    IsDeleted = data.IsDeleted;
                    LastModifiedDate = data.LastModifiedDate;
                    IsSynced = true;
                    CloudId = data.Id;
                });
            }
            else
            {
                if (Id == null)
                    Id = data.RealmId;
                UserId = userId;

                ModuleId = data.ModuleAddress;
                HIN = data.HIN;
                ShareCode = data.ShareCode;
                BoatName = data.BoatName;
                FuelOnboard = data.FuelOnBoard;
                FuelRemaining = data.FuelRemaining;
                FuelUsed = data.FuelUsed;
                FuelUsedResetPending = data.FuelUsedResetPending;
                OfflineFuel = data.OfflineFuel;
                IsOfflineFuelAdded = data.IsOfflineFuelAdded;
                AverageFuelFlow = data.AverageFuelFlow;
                FuelTankCapacity = data.FuelTankCapacity;
                NumberOfEngines = data.NumberOfEngines;
                ActiveSensors = data.ActiveSensors;
                BoatHouseBulletinData = data.BoatHouseBulletinData;
                BoatHouseBulletinTopSpeed = data.BoatHouseBulletinTopSpeed;
                BoatHouseBulletinTopSpeedRPM = data.BoatHouseBulletinTopSpeedRPM;
                IsSetupComplete = data.IsSetupComplete;
                IsShared = data.IsShared;
                IsDeleted = data.IsDeleted;
                LastModifiedDate = data.LastModifiedDate;
                IsSynced = true;
                CloudId = data.Id;
            }

            // This runs after the Id is settled because new module data is tied to the profile
            // through Id and the ModuleData lookup queries by it. When the cloud sends no module
            // data, any existing local module record is left unchanged.
            if (data.ModuleData != null)
            {
                if (ModuleData == null)
                {
                    var md = new RealmObjectFactory().CreateModuleData();
                    md.SetOwningProfile(Id);
                    md.SetDataFromCloud(userId, data.ModuleData);
                    // The new module record is stored through its own Save, separate from this
                    // profile's write transaction.
                    md.Save();
                }
                else
                {
                    ModuleData.SetDataFromCloud(userId, data.ModuleData);
                }
            }
        }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// LastModified is separate from LastModifiedDate; only SetLastModified writes it, and the
        /// Set* stamping touches only the ticks value.
        /// </summary>
        public DateTimeOffset LastModified { get; set; }
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Stamps LastModifiedDate but, unlike the field setters, does not clear IsSynced.
        /// </summary>
        public void SetUserId(string value)
        {
            Realm.Write(() =>
            {
                UserId = value;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }
        /// <summary>
        /// The profile's own IsSynced is not cleared here, only each child's. Passing false clears
        /// the profile's flag but leaves child records as they are.
        /// </summary>
        public void SetIsDeleted(bool value)
        {
            Realm.Write(() =>
            {
                IsDeleted = value;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });

            // Deleting the lot owned objects when this one is deleted.
            if (value)
            {
                // Each child is updated through its own SetIsDeleted and SetIsSynced calls after
                // this profile's write transaction has closed, so the children are still stored
                // and are only flagged for sync.
                var maintRepo = new RealmRepository<RealmMaintenanceLogEntry>();
                foreach (var objToDelete in maintRepo.FindBy(f => f.ProfileId == this.Id))
                {
                    objToDelete.SetIsDeleted(true);
                    objToDelete.SetIsSynced(false);
                }

                var engInfoRepo = new RealmRepository<RealmEngineInfo>();
                foreach (var objToDelete in engInfoRepo.FindBy(f => f.ProfileId == this.Id))
                {
                    objToDelete.SetIsDeleted(true);
                    objToDelete.SetIsSynced(false);
                }

                var moduleDataRepo = new RealmRepository<RealmModuleData>();
                foreach (var objToDelete in moduleDataRepo.FindBy(f => f.ProfileId == this.Id))
                {
                    objToDelete.SetIsDeleted(true);
                    objToDelete.SetIsSynced(false);
                }

                var perfRepo = new RealmRepository<RealmPerformanceRun>();
                foreach (var objToDelete in perfRepo.FindBy(f => f.ProfileId == this.Id))
                {
                    objToDelete.SetIsDeleted(true);
                    objToDelete.SetIsSynced(false);
                }

                var fuelMomentRepo = new RealmRepository<RealmFuelMoment>();
                foreach (var objToDelete in fuelMomentRepo.FindBy(f => f.RealmBoatProfileId == this.Id))
                {
                    objToDelete.SetIsDeleted(true);
                    objToDelete.SetIsSynced(false);
                }
            }
        }

        /// <summary>
        /// Even marking the record as synced moves LastModifiedDate to the current time.
        /// </summary>
        public void SetIsSynced(bool value)
        {
            Realm.Write(() =>
            {
                IsSynced = value;

                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Stores the value as given without touching IsSynced or LastModifiedDate.
        /// </summary>
        public void SetLastModified(DateTimeOffset value)
        {
            Realm.Write(() =>
            {
                LastModified = value;
            });
        }

        /// <summary>
        /// Sets the ticks value directly instead of using the current time, and leaves IsSynced as
        /// it is.
        /// </summary>
        public void SetLastModifiedDate(long value)
        {
            Realm.Write(() =>
            {
                LastModifiedDate = value;
            });
        }
    }
}
