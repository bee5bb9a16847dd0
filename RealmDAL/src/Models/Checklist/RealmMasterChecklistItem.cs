using System;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;

namespace RealmDAL.Models.Checklist
{
    /// <summary>
    /// One line of a master checklist, joined to it through MasterChecklistId. Priority gives the
    /// order within the list, from 0.
    /// </summary>
    [Explicit]
    public class RealmMasterChecklistItem : RealmObject, IMasterChecklistItem
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string MasterChecklistId { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        private RealmRepository<RealmMasterChecklistItem> _repo;

        [Preserve]
        public RealmMasterChecklistItem()
        {
        }

        /// <summary>
        /// The parent must be saved first, so its Id is set.
        /// </summary>
        public RealmMasterChecklistItem(IMasterChecklist parent)
        {
            MasterChecklistId = parent?.Id;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmMasterChecklistItem>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmMasterChecklistItem>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// Moves the item one place up the list, e.g. when an item above it is deleted.
        /// </summary>
        public void MoveUpPriority()
        {
            Realm.Write(() =>
            {
                Priority--;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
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
        /// As for the master checklist, a local soft delete is kept even when the cloud says
        /// otherwise.
        /// </summary>
        public void SetDataFromCloud(string userId, ChecklistItemViewModel data)
        {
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

        private void CopyFromCloud(string userId, ChecklistItemViewModel data)
        {
            UserId = userId;
            MasterChecklistId = data.RealmChecklistId;
            Name = data.Name;
            Priority = data.Priority;
            if (!IsDeleted)
            {
                IsDeleted = data.IsDeleted;
            }
            LastModifiedDate = data.LastModifiedDate;
            IsSynced = true;
        }
    }
}
