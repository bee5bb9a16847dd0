/*
 * Persists one maintenance log entry in Realm: the date, the engine hours, notes, the engine, who
 * did the service and the sync state. The per-item records are RealmItemLogEntry objects stored
 * separately and tied to this entry through MainLogId == Id. LoggedItems queries them on each
 * read, and Remove deletes them before the entry. SetDataFromCloud copies a cloud view model into
 * the entry and then updates or creates each item record. The Set* methods change the sync fields
 * inside a Realm write transaction. Most of them also stamp LastModifiedDate with the current UTC
 * ticks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GenericDataAccess;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using Realms;
using RealmDAL.Repository;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;

namespace RealmDAL.Models.Profile.Maintenance
{
    [Explicit]
    public class RealmMaintenanceLogEntry : RealmObject, IRealmObject, IMaintenanceLogEntry
    {
        public DateTimeOffset DateOfService { get; set; }

        public int HoursAtService { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Runs a new query on every get and copies the results into a List, so the caller gets a
        /// snapshot. The list is empty when no item record has this Id as MainLogId.
        /// </summary>
        public IList<IItemLogEntry> LoggedItems
        {
            get
            {
                var repo = new RealmRepository<RealmItemLogEntry>();
                var subRecords = repo.FindBy(itemlog => itemlog.MainLogId == Id);
                return new List<IItemLogEntry>(subRecords);
            }
        }

        public int EngineId { get; set; }

        /// <summary>
        /// The enum is stored as its int value. The getter casts it back without a range check, so
        /// any stored int comes back as a ServicedBy.
        /// </summary>
        private int _servicedBy { get; set; }

        public ServicedBy ServicedBy { get => (ServicedBy)_servicedBy; set => _servicedBy = (int)value; }

        public string DealerName { get; set; }

        public string ProfileId { get; set; }

        public override string ToString()
        {
            return HoursAtService.ToString() + " hours : " + Notes;
        }

        /// <summary>
        /// Unlike RealmMaintenanceItem, no repository is made here, so Save and Remove create _repo
        /// on first use.
        /// </summary>
        [Preserve]
        public RealmMaintenanceLogEntry()
        {
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }

            if (_repo == null)
            {
                _repo = new RealmRepository<RealmMaintenanceLogEntry>();
            }

            _repo.Save(this);
        }

        /// <summary>
        /// Child item records are removed first, so none are left whose MainLogId points to a
        /// deleted entry.
        /// </summary>
        public void Remove()
        {
            var subrepo = new RealmRepository<RealmItemLogEntry>();
            var subitems = subrepo.FindBy(f => f.MainLogId == Id);
            foreach (var item in subitems)
            {
                item.Remove();
            }

            if (_repo == null)
            {
                _repo = new RealmRepository<RealmMaintenanceLogEntry>();
            }

            _repo.Remove(this);
        }

        public void SetDataFromCloud(string userId, MaintenanceLogEntryViewModel data)
        {
            // A null Realm means the object is not yet managed, so its properties can be set
            // directly. A managed object must be changed inside Realm.Write. The primary key Id is
            // filled only on the unmanaged path, and only when it is still null.
            if (Realm == null)
            {
                if (Id == null)
                {
                    Id = data.RealmId;
                }

                UserId = userId;
                ProfileId = data.RealmBoatProfileId;
                DateOfService = data.DateOfService.ToLocalTime();
                HoursAtService = (int)data.HoursAtService;
                Notes = data.Notes;
                EngineId = data.EngineId;
                _servicedBy = data.ServicedBy;
                DealerName = data.DealerName;
                LastModifiedDate = data.LastModifiedDate;
                // The values come from the cloud, so the entry is marked synced and keeps the
                // cloud LastModifiedDate instead of stamping the current time.
                IsSynced = true;
                IsDeleted = data.IsDeleted;
            }
            else
            {
                Realm.Write(() =>
                {
                    UserId = userId;
                    ProfileId = data.RealmBoatProfileId;
                    DateOfService = data.DateOfService.ToLocalTime();
                    HoursAtService = (int)data.HoursAtService;
                    Notes = data.Notes;
                    EngineId = data.EngineId;
                    _servicedBy = data.ServicedBy;
                    DealerName = data.DealerName;
                    LastModifiedDate = data.LastModifiedDate;
                    IsSynced = true;
                    IsDeleted = data.IsDeleted;
                });
            }

            // An item record found by its RealmId is updated in place. Otherwise a new one is
            // built by the factory with this entry as parent and the current UTC ticks, filled
            // from the cloud data and saved.
            foreach (var itemlog in data.MaintenanceLogItems)
            {
                var repo = new RealmRepository<RealmItemLogEntry>();
                var subRecord = repo.FindByKey(itemlog.RealmId);
                if (subRecord != null)
                {
                    subRecord.SetDataFromCloud(userId, itemlog);
                }
                else
                {
                    var factory = new RealmObjectFactory();
                    var newRecord = factory.CreateItemLogEntry(this, itemlog.Replaced, itemlog.Inspected,
                        itemlog.MaintenanceItemType, userId, DateTime.Now.ToUniversalTime().Ticks);
                    newRecord.SetDataFromCloud(userId, itemlog);
                    newRecord.Save();
                }
            }
        }

        #region Realm Methods/Members

        private RealmRepository<RealmMaintenanceLogEntry> _repo;

        [PrimaryKey]
        [Preserve]
        [WovenProperty]
        public string Id { get; set; }

        [WovenProperty]
        [Preserve]
        public string CloudBoatProfileId { get; set; }

        /// <summary>
        /// Needs a managed object, because Realm is dereferenced. Unlike the setters below, it
        /// leaves LastModifiedDate unchanged.
        /// </summary>
        public void SetCloudBoatProfileId(string value)
        {
            Realm.Write(() => { CloudBoatProfileId = value; });
        }

        [Preserve]
        [WovenProperty]
        public string UserId { get; set; }

        [WovenProperty]
        [Preserve]
        public bool IsDeleted { get; set; }

        [WovenProperty]
        [Preserve]
        public bool IsSynced { get; set; }

        [WovenProperty]
        [Preserve]
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Each of these setters writes its value and the current UTC ticks in one transaction, so
        /// the change and its timestamp are saved together.
        /// </summary>
        public void SetUserId(string value)
        {
            Realm.Write(() =>
            {
                UserId = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        public void SetIsDeleted(bool value)
        {
            Realm.Write(() =>
            {
                IsDeleted = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        public void SetIsSynced(bool value)
        {
            Realm.Write(() =>
            {
                IsSynced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Writes the caller's value as is, with no UTC stamping, e.g. to restore a timestamp that
        /// came from elsewhere.
        /// </summary>
        public void SetLastModifiedDate(long value)
        {
            Realm.Write(() => { LastModifiedDate = value; });
        }

        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<RealmMaintenanceLogEntry>();
        }

        #endregion
    }
}
