/*
 * A persisted Realm record for one maintenance log line: whether a maintenance item was inspected
 * or replaced, linked by ItemId to a RealmMaintenanceItem and by MainLogId to its log entry. It is
 * written through RealmRepository with Save and Remove. The Set* methods change one flag inside a
 * Realm write transaction and stamp LastModifiedDate. SetDataFromCloud copies a cloud view model
 * onto the record and marks it synced, whether or not the object is already stored in a realm.
 */
using System;
using System.Linq;
using Realms;

using GenericDataAccess.Profile;
using GenericDataAccess;
using GenericDataAccess.Profile.Maintenance;
using RealmDAL.Repository;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;

namespace RealmDAL.Models.Profile.Maintenance
{
    public class RealmItemLogEntry: RealmObject, IDataObject, IItemLogEntry
    {
        /// <summary>
        /// Builds a new repository on every read and looks up the maintenance item whose key equals
        /// ItemId, so the result reflects the database at the time of the call.
        /// </summary>
        public IMaintenanceItem Item
        {
            get
            {
                var repo = new RealmRepository<RealmMaintenanceItem>();
                return repo.FindByKey(this.ItemId);
            }
        }
        public string ItemId { get; set; }
        public bool Inspected { get; set; }
        public bool Replaced { get; set; }

        [PrimaryKey]
        public string Id { get; set; }
        public string MainLogId { get; set; }
        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// Last modified date time stored as UTC TICKS
        /// </summary>
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Realm needs a public parameterless constructor to create instances when it reads records
        /// back.
        /// </summary>
        public RealmItemLogEntry()
        {
        }

        /// <summary>
        /// Created lazily by Save or Remove and then reused for later calls on the same instance.
        /// </summary>
        private RealmRepository<RealmItemLogEntry> _repo;
        /// <summary>
        /// Store this object to the database
        /// </summary>
        public void Save()
        {
            // A new GUID string is assigned before the first save, so the primary key is set even
            // when the caller never supplied one.
            if (String.IsNullOrEmpty(Id))
            {
                Id = System.Guid.NewGuid().ToString();
            }
            if (_repo == null)
                _repo = new RealmRepository<RealmItemLogEntry>();
            _repo.Save(this);
        }

        /// <summary>
        /// Remove this object from the database
        /// </summary>
        public void Remove()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmItemLogEntry>();

            _repo.Remove(this);
        }
        /// <summary>
        /// Sets the UserId
        /// </summary>
        /// <param name="value">string</param>
        public void SetUserId(string value)
        {
            // Realm is null until the object is added to a realm, so these setters need a stored
            // object. Each one also stamps LastModifiedDate with the current UTC time in ticks.
            Realm.Write(() =>
            {
                this.UserId = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// sets the isdeleted based on what is passed
        /// </summary>
        /// <param name="value">bool</param>
        public void SetIsDeleted(bool value)
        {
            Realm.Write(() =>
            {
                this.IsDeleted = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// sets the isSynced based on what is passed
        /// </summary>
        /// <param name="value">bool</param>
        public void SetIsSynced(bool value)
        {

            Realm.Write(() =>
            {
                this.IsSynced = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// sets the last modified date
        /// </summary>
        /// <param name="value">long</param>
        public void SetLastModifiedDate(long value)
        {

            Realm.Write(() =>
            {
                // Stores the caller's value as given, with no current-time stamp, so a timestamp
                // taken from elsewhere can be kept as it is.
                this.LastModifiedDate = value;
            });
        }
        public void SetDataFromCloud(string userId, MaintenanceLogItemViewModel data)
        {
            // A stored object may only be changed inside a write transaction. An unmanaged object
            // is set directly and can pick up its Id before it is first saved.
            if (this.Realm != null)
            {
                this.Realm.Write(() =>
                {
                    this.Inspected = data.Inspected;
                    this.Replaced = data.Replaced;

                    var repo = new RealmRepository<RealmMaintenanceItem>();
                    // The item is found by matching the cloud item type against ShortName. First
                    // throws if no maintenance item has that short name.
                    this.ItemId = repo.FindBy(mi => mi.ShortName == data.MaintenanceItemType).First().Id;
                    this.MainLogId = data.MaintenanceLogEntryRealmId;
                    this.LastModifiedDate = data.LastModifiedDate;
                    this.IsSynced = true;
                    this.UserId = userId;
                });
            }
            else
            {
                // The Id is filled in only on an unmanaged object without one, so a key that is
                // already set is never overwritten.
                if (this.Id == null)
                {
                    this.Id = data.RealmId;
                }
                this.Inspected = data.Inspected;
                this.Replaced = data.Replaced;
                var repo = new RealmRepository<RealmMaintenanceItem>();
                this.ItemId = repo.FindBy(mi => mi.ShortName == data.MaintenanceItemType).First().Id;
                this.MainLogId = data.MaintenanceLogEntryRealmId;
                this.LastModifiedDate = data.LastModifiedDate;
                this.IsSynced = true;
                this.UserId = userId;
            }
        }
    }
}
