using System;
using System.Collections.Generic;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;

namespace RealmDAL.Models.Checklist
{
    /// <summary>
    /// A master checklist as used on one day; its ticks are day checklist items joined through
    /// DayChecklistId.
    /// </summary>
    [Explicit]
    public class RealmDayChecklist : RealmObject, IDayChecklist
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string MasterChecklistId { get; set; }
        public DateTimeOffset Date { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        private RealmRepository<RealmDayChecklist> _repo;

        [Preserve]
        public RealmDayChecklist()
        {
        }

        /// <summary>
        /// The parent must be saved first, so its Id is set.
        /// </summary>
        public RealmDayChecklist(IMasterChecklist parent)
        {
            MasterChecklistId = parent?.Id;
        }

        /// <summary>
        /// Looked up on each read; null when the master checklist is gone.
        /// </summary>
        public IMasterChecklist Parent
        {
            get
            {
                if (MasterChecklistId == null)
                {
                    return null;
                }
                return new RealmRepository<RealmMasterChecklist>().FindByKey(MasterChecklistId);
            }
        }

        /// <summary>
        /// A snapshot of this day's items, soft-deleted ones included, so they still reach the
        /// cloud.
        /// </summary>
        public IList<IDayChecklistItem> GetItems()
        {
            return new List<IDayChecklistItem>(new RealmRepository<RealmDayChecklistItem>().FindBy(i => i.DayChecklistId == Id));
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmDayChecklist>();
            }
            _repo.Save(this);
        }

        /// <summary>
        /// The items go first, while this list's Id can still be read.
        /// </summary>
        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmDayChecklist>();
            }
            foreach (var item in new RealmRepository<RealmDayChecklistItem>().FindBy(i => i.DayChecklistId == Id))
            {
                item.Remove();
            }
            _repo.Remove(this);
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
        /// Takes the cloud's copy, then adds or updates its items by their RealmId; local items
        /// the cloud does not list are kept.
        /// </summary>
        public void SetDataFromCloud(string userId, DayChecklistViewModel data)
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

            foreach (var item in data.DayChecklistItems)
            {
                var localItem = new RealmRepository<RealmDayChecklistItem>().FindByKey(item.RealmId);
                if (localItem != null)
                {
                    localItem.SetDataFromCloud(userId, item);
                }
                else
                {
                    var newItem = new RealmDayChecklistItem();
                    newItem.SetDataFromCloud(userId, item);
                    newItem.Save();
                }
            }
        }

        private void CopyFromCloud(string userId, DayChecklistViewModel data)
        {
            UserId = userId;
            MasterChecklistId = data.RealmMasterChecklistId;
            Date = data.Date;
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            IsSynced = true;
        }
    }
}
