/*
 * Stores one day's tick for one master checklist item as a Realm object, linked by stored ids that
 * Parent and MasterItem look up on each read. Save gives a new item an Id before the repository
 * stores it. The setters then change the stored object inside Realm write transactions and stamp
 * LastModifiedDate. SetDataFromCloud fills the item from a cloud view model, whether or not it is
 * stored yet.
 */
using System;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;

namespace RealmDAL.Models.Checklist
{
    /// <summary>
    /// A master checklist item's tick on one day, joined to the day list through DayChecklistId
    /// and to the master item through MasterListItemId.
    /// </summary>
    [Explicit]
    public class RealmDayChecklistItem : RealmObject, IDayChecklistItem
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string DayChecklistId { get; set; }
        public string MasterListItemId { get; set; }
        public bool Checked { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Made on the first Save or Remove and reused after that, so each item holds at most one
        /// repository.
        /// </summary>
        private RealmRepository<RealmDayChecklistItem> _repo;

        [Preserve]
        public RealmDayChecklistItem()
        {
        }

        /// <summary>
        /// Copies only the ids. A null parent or master leaves that link null, and Id stays empty
        /// until Save.
        /// </summary>
        public RealmDayChecklistItem(IDayChecklist parent, IMasterChecklistItem master)
        {
            DayChecklistId = parent?.Id;
            MasterListItemId = master?.Id;
        }

        public IDayChecklist Parent
        {
            get
            {
                if (DayChecklistId == null)
                {
                    return null;
                }
                // Each read makes a new repository and looks the day list up by key, so nothing is
                // cached between calls.
                return new RealmRepository<RealmDayChecklist>().FindByKey(DayChecklistId);
            }
        }

        public IMasterChecklistItem MasterItem
        {
            get
            {
                if (MasterListItemId == null)
                {
                    return null;
                }
                return new RealmRepository<RealmMasterChecklistItem>().FindByKey(MasterListItemId);
            }
        }

        public void Save()
        {
            // Only a null or empty Id gets a fresh Guid, so an Id already taken from the cloud is
            // kept.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmDayChecklistItem>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmDayChecklistItem>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// Ticks or clears the item; the item must be saved first.
        /// </summary>
        public void ToggleChecked()
        {
            // Realm is set only once the item is stored, and a stored object may be changed only
            // inside a write transaction.
            Realm.Write(() =>
            {
                Checked = !Checked;
                // In 100-nanosecond UTC ticks. Clearing IsSynced marks the tick for upload.
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        /// <summary>
        /// Stamps the change time but leaves IsSynced as it is.
        /// </summary>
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

        public void SetDataFromCloud(string userId, DayChecklistItemViewModel data)
        {
            // A stored item is changed in a transaction and keeps its Id. An item not yet stored
            // takes the cloud's RealmId, and only when it has no Id.
            if (Realm != null)
            {
                Realm.Write(() => CopyFromCloud(userId, data));
            }
            else
            {
                if (Id == null)
                {
                    Id = data.RealmId;
                }
                CopyFromCloud(userId, data);
            }
        }

        private void CopyFromCloud(string userId, DayChecklistItemViewModel data)
        {
            UserId = userId;
            DayChecklistId = data.RealmDayChecklistId;
            MasterListItemId = data.RealmMasterListItemId;
            Checked = data.Checked;
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            // Marked synced because the values came from the cloud, with the cloud's
            // LastModifiedDate rather than the current time.
            IsSynced = true;
        }
    }
}
