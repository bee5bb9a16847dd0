/*
 * Represents a master checklist stored in Realm. Each persisted property reads and writes Realm
 * storage once the object is managed, and uses a private backing field before that. Child items
 * and day checklists are not held as relations: they are found by matching their MasterChecklistId
 * to this Id on every access. SetDataFromCloud merges a cloud ChecklistViewModel into this object
 * and then into each of its items, creating any item that is missing locally. Save, Remove and the
 * Set* methods keep the stored copy in step, and the nested helper copies the unmanaged field
 * values into Realm.
 */
using GenericDataAccess;
using GenericDataAccess.Checklist;
using System;
using System.Collections.Generic;
using System.Reflection;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Globalization.Resx;

namespace RealmDAL.Models.Checklist
{
    [Woven(typeof(RealmHelper)), Explicit, Preserve(AllMembers = true)]
    public class RealmMasterChecklist : RealmObject, IRealmObject, IMasterChecklist
    {
        /// <summary>
        /// Backing fields hold values only while the object is unmanaged; once it is managed, the
        /// properties go to Realm storage instead.
        /// </summary>
        private string _name;
        private string _id;
        /// <summary>
        /// Created on first use by Save or Remove and then kept for this instance.
        /// </summary>
        private RealmRepository<RealmMasterChecklist> _repo;
        private string _userId;
        private bool _isDeleted;
        private bool _isSynced;
        private long _lastModifiedDate;

        [Preserve]
        public RealmMasterChecklist()
        {
        }

        [WovenProperty, Preserve, PrimaryKey]
        public string Id
        {
            get
            {
                // Unmanaged instances have no Realm storage, so the field is the only source until
                // the object is copied into Realm.
                if (IsManaged)
                    return this.GetStringValue("Id");
                return _id;
            }
            set
            {
                if (!IsManaged)
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                    return;
                }
                // Unlike the other setters, this uses the unique-value setter because Id is the
                // primary key.
                this.SetStringValueUnique("Id", value);
            }
        }

        public IList<IDayChecklist> DayChecklists
        {
            get
            {
                // Runs a new query on every get and copies the results into a fresh list, so
                // callers get a snapshot that does not change and skips soft-deleted day
                // checklists.
                return new List<IDayChecklist>(new RealmRepository<RealmDayChecklist>().FindBy(l => l.MasterChecklistId == Id && !l.IsDeleted));
            }
        }

        public IList<IMasterChecklistItem> MasterListItems
        {
            get
            {
                // Like DayChecklists, each get queries again and leaves out items marked
                // IsDeleted.
                return new List<IMasterChecklistItem>(new RealmRepository<RealmMasterChecklistItem>().FindBy(i => i.MasterChecklistId == Id && !i.IsDeleted));
            }
        }

        public void SetDataFromCloud(string userId, ChecklistViewModel data)
        {
            // A managed object can only be changed inside a write transaction, so that path wraps
            // the assignments in Realm.Write, while an unmanaged one is set directly.
            if (Realm != null)
            {
                Realm.Write(() =>
                {
                    UserId = userId;
                    Name = data.Name;
                    // Deletion is one-way: a local true is never cleared by the cloud value, and a
                    // cloud true marks it deleted.
                    if (!IsDeleted)
                    {
                        IsDeleted = data.IsDeleted;
                    }
                    LastModifiedDate = data.LastModifiedDate;
                    IsSynced = true;
                });
            }
            else
            {
                // Only an unmanaged object without an Id takes the cloud RealmId, and an Id that
                // is already set is kept.
                if (Id == null)
                {
                    Id = data.RealmId;
                }
                UserId = userId;
                Name = data.Name;

                if (!IsDeleted)
                {
                    IsDeleted = data.IsDeleted;
                }
                LastModifiedDate = data.LastModifiedDate;
                IsSynced = true;
            }

            // Items are matched to local rows by primary key. A found item is updated in place. A
            // missing one is made through the factory, filled from the cloud and saved.
            foreach (var item in data.ChecklistItems)
            {
                var localRealmItem = new RealmRepository<RealmMasterChecklistItem>().FindByKey(item.RealmId);
                if (localRealmItem != null)
                {
                    localRealmItem.SetDataFromCloud(userId, item);
                }
                else
                {
                    var checklistItem = new RealmObjectFactory().CreateMasterChecklistItem(userId, item.LastModifiedDate);
                    checklistItem.SetDataFromCloud(userId, item);
                    checklistItem.Save();
                }
            }
        }

        [Preserve, WovenProperty]
        public string Name
        {
            get
            {
                if (IsManaged)
                    return this.GetStringValue("Name");
                return _name;
            }
            set
            {
                if (!IsManaged)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                    return;
                }
                this.SetStringValue("Name", value);
            }
        }

        public string NameLocalized
        {
            get
            {
                // Name must not be null here. Spaces and hyphens are removed and the match ignores
                // case, so "Winterizing ChkList" becomes "WinterizingChkList" and matches
                // ChecklistType.WinterizingChkList.
                var name = Name.Replace(" ", "").Replace("-", "");
                if (Enum.TryParse(name, true, out ChecklistType type))
                {
                    switch (type)
                    {
                        case ChecklistType.PreDepartureChkList:
                            return AppResources.PreDepartureLabel;
                        case ChecklistType.EquipmentPreDepartureChkList:
                            return AppResources.EquipmentLabel;
                        case ChecklistType.WinterizingChkList:
                            return AppResources.WinterizingLabel;
                        case ChecklistType.AISPrevention:
                            return AppResources.AquaticInvasiveSpeciesPrevention;
                        // A parsed value with no label falls back to the stored name, as does text
                        // that does not parse.
                        default:
                            return Name;
                    }
                }
                return Name;
            }
        }

        public void Save()
        {
            // An object with a null or empty Id gets a new GUID before its first save, so the
            // primary key is always set when it is saved.
            if (string.IsNullOrEmpty(Id))
                Id = Guid.NewGuid().ToString();

            if (_repo is null)
                _repo = new RealmRepository<RealmMasterChecklist>();

            _repo.Save(this);
        }

        /// <summary>
        /// Children are removed first, while this object's Id is still used in the queries.
        /// </summary>
        public void Remove()
        {
            if (_repo is null)
                _repo = new RealmRepository<RealmMasterChecklist>();

            // This query has no IsDeleted filter, so soft-deleted items are also removed.
            foreach (var item in new RealmRepository<RealmMasterChecklistItem>().FindBy(item => item.MasterChecklistId == Id))
            {
                item.Remove();
            }
            foreach (var list in new RealmRepository<RealmDayChecklist>().FindBy(list => list.MasterChecklistId == Id))
            {
                list.Remove();
            }
            _repo.Remove(this);
        }

        [WovenProperty, Preserve]
        public string UserId
        {
            get
            {
                if (IsManaged)
                    return this.GetStringValue("UserId");
                return _userId;
            }
            set
            {
                if (!IsManaged)
                {
                    _userId = value;
                    RaisePropertyChanged("UserId");
                    return;
                }
                this.SetStringValue("UserId", value);
            }
        }

        [WovenProperty, Preserve]
        public bool IsDeleted
        {
            get
            {
                if (IsManaged)
                    return this.GetBooleanValue("IsDeleted");
                return _isDeleted;
            }
            set
            {
                if (!IsManaged)
                {
                    _isDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                    return;
                }
                this.SetBooleanValue("IsDeleted", value);
            }
        }

        [WovenProperty, Preserve]
        public bool IsSynced
        {
            get
            {
                if (IsManaged)
                    return this.GetBooleanValue("IsSynced");
                return _isSynced;
            }
            set
            {
                if (!IsManaged)
                {
                    _isSynced = value;
                    RaisePropertyChanged("IsSynced");
                    return;
                }
                this.SetBooleanValue("IsSynced", value);
            }
        }

        [Preserve, WovenProperty]
        public long LastModifiedDate
        {
            get
            {
                if (IsManaged)
                    return this.GetRealmIntegerValue<long>("LastModifiedDate");
                return _lastModifiedDate;
            }
            set
            {
                if (!IsManaged)
                {
                    _lastModifiedDate = value;
                    RaisePropertyChanged("LastModifiedDate");
                    return;
                }
                this.SetRealmIntegerValue<long>("LastModifiedDate", value);
            }
        }

        /// <summary>
        /// Usable only on a managed object, since Realm is null otherwise. Stamps LastModifiedDate
        /// with the current UTC time in ticks.
        /// </summary>
        public void SetUserId(string value)
        {
            this.Realm.Write(() =>
            {
                UserId = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Marks a change with a UTC ticks timestamp, as SetUserId does.
        /// </summary>
        public void SetIsDeleted(bool value)
        {
            this.Realm.Write(() =>
            {
                IsDeleted = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        public void SetIsSynced(bool value)
        {
            this.Realm.Write(() =>
            {
                IsSynced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Writes the given value as it is, with no new timestamp.
        /// </summary>
        public void SetLastModifiedDate(long value)
        {
            this.Realm.Write(() =>
            {
                LastModifiedDate = value;
            });
        }

        public TypeInfo GetTypeInfo() => TypeInfoHelper.GetInfo<RealmMasterChecklist>();

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                return new RealmMasterChecklist();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var typedInstance = (RealmMasterChecklist)instance;
                // Each value goes through its property setter, which writes to Realm storage once
                // the instance is managed.
                if (!skipDefaults || typedInstance._name != null)
                {
                    typedInstance.Name = typedInstance._name;
                }
                if (!skipDefaults || typedInstance._userId != null)
                {
                    typedInstance.UserId = typedInstance._userId;
                }
                if (!skipDefaults || typedInstance._isDeleted != false)
                {
                    typedInstance.IsDeleted = typedInstance._isDeleted;
                }
                if (!skipDefaults || typedInstance._isSynced != false)
                {
                    typedInstance.IsSynced = typedInstance._isSynced;
                }
                if (!skipDefaults || typedInstance._lastModifiedDate != 0L)
                {
                    typedInstance.LastModifiedDate = typedInstance._lastModifiedDate;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var typedInstance = (RealmMasterChecklist)instance;
                value = typedInstance.Id;
                return true;
            }
        }
    }
}
