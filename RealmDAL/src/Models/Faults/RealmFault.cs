/*
 * Keeps one engine fault per boat profile as a Realm object: how often and when it was last seen,
 * its translated texts and the user's silence, block and delete flags. Save assigns an Id before
 * the repository stores the fault. The other setters change it inside write transactions. Most
 * setters stamp LastModifiedDate and clear IsSynced so the change goes to the cloud. Their
 * NoLastModifiedDate variants change the same fields without marking the fault. SetDataFromCloud
 * replaces every field with the cloud's copy and marks it synced.
 */
using System;
using GenericDataAccess;
using GenericDataAccess.Faults;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;

namespace RealmDAL.Models.Faults
{
    /// <summary>
    /// An engine fault seen on a boat profile. The same fault (profile, key and engine) is kept
    /// once and counted each time it comes again, with the texts that explain it.
    /// </summary>
    [Explicit]
    public class RealmFault : RealmObject, IRealmFault
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string ProfileId { get; set; }
        public string CloudBoatProfileId { get; set; }

        /// <summary>
        /// The fault as the module sent it, as JSON.
        /// </summary>
        public string BaseFaultJSON { get; set; }
        public string FaultKey { get; set; }
        public int FaultId { get; set; }
        public bool IsUniversalFault { get; set; }
        public string SoftwareVersion { get; set; }
        public int EnginePosition { get; set; }

        /// <summary>
        /// When the fault was last seen.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        /// <summary>
        /// Raised by one on each IncreaseCount call. The cloud's copy replaces it outright.
        /// </summary>
        public int FaultCount { get; set; }

        /// <summary>
        /// The ids and texts from here through IsTranslationComplete are written together, only
        /// through SetTranslations.
        /// </summary>
        public int FaultTypeId { get; set; }
        public int FailureTypeId { get; set; }
        public int ActionId { get; set; }
        public int ShortId { get; set; }
        public int LongId { get; set; }
        public string FaultTypeText { get; set; }
        public string FailureTypeText { get; set; }
        public string ActionText { get; set; }
        public string ShortText { get; set; }
        public string LongText { get; set; }
        public bool IsTranslationComplete { get; set; }

        /// <summary>
        /// Each flag has a setter that marks the fault changed and a variant that does not.
        /// </summary>
        public bool IsSilenced { get; set; }
        public bool IsBlocked { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Made on the first Save or Remove and reused after that.
        /// </summary>
        private RealmRepository<RealmFault> _repo;

        public void Save()
        {
            // Only a null or empty Id gets a fresh Guid, so an Id taken from the cloud is kept.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmFault>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmFault>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// Counts one more occurrence seen at the given time. A fault the user had cleared comes
        /// back with it.
        /// </summary>
        public void IncreaseCount(DateTimeOffset timeStamp)
        {
            // All fields change in one transaction. For example, a fault at count 3 that the user
            // had deleted comes back at count 4, with the new time, IsDeleted false and IsSynced
            // false.
            Realm.Write(() =>
            {
                FaultCount++;
                TimeStamp = timeStamp;
                IsDeleted = false;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        /// <summary>
        /// As IncreaseCount, but the record is not marked as changed; for faults carried over from
        /// an older store.
        /// </summary>
        public void IncreaseCountWithNoLastModifiedDate(DateTimeOffset timeStamp)
        {
            // Leaves LastModifiedDate and IsSynced as they were, so a fault already marked synced
            // stays marked.
            Realm.Write(() =>
            {
                FaultCount++;
                TimeStamp = timeStamp;
                IsDeleted = false;
            });
        }

        public void SetIsSilenced(bool value)
        {
            // A new LastModifiedDate and IsSynced false mark the flag for upload to the cloud.
            Realm.Write(() =>
            {
                IsSilenced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetIsSilencedNoLastModifiedDate(bool value)
        {
            // Only the flag changes; the fault is not marked as changed.
            Realm.Write(() =>
            {
                IsSilenced = value;
            });
        }

        public void SetIsBlocked(bool value)
        {
            Realm.Write(() =>
            {
                IsBlocked = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetIsBlockedNoLastModifiedDate(bool value)
        {
            Realm.Write(() =>
            {
                IsBlocked = value;
            });
        }

        public void UpdateFaultTranslations(string baseFaultJson, int faultTypeId, int failureTypeId, int actionId, int shortId, int longId,
            string faultTypeText, string failureTypeText, string actionText, string shortText, string longText, bool isTranslationComplete)
        {
            // SetTranslations does the assignments. This wrapper supplies the transaction and
            // marks the fault changed.
            Realm.Write(() =>
            {
                SetTranslations(baseFaultJson, faultTypeId, failureTypeId, actionId, shortId, longId, faultTypeText, failureTypeText,
                    actionText, shortText, longText, isTranslationComplete);
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void UpdateFaultTranslationsNoLastModifiedDate(string baseFaultJson, int faultTypeId, int failureTypeId, int actionId, int shortId, int longId,
            string faultTypeText, string failureTypeText, string actionText, string shortText, string longText, bool isTranslationComplete)
        {
            // Same assignments, but LastModifiedDate and IsSynced are left as they were.
            Realm.Write(() =>
            {
                SetTranslations(baseFaultJson, faultTypeId, failureTypeId, actionId, shortId, longId, faultTypeText, failureTypeText,
                    actionText, shortText, longText, isTranslationComplete);
            });
        }

        /// <summary>
        /// Plain assignments with no transaction of their own. Callers must already be inside a
        /// write on a stored fault, or the fault must not be stored yet, as on CopyFromCloud's
        /// second path.
        /// </summary>
        private void SetTranslations(string baseFaultJson, int faultTypeId, int failureTypeId, int actionId, int shortId, int longId,
            string faultTypeText, string failureTypeText, string actionText, string shortText, string longText, bool isTranslationComplete)
        {
            BaseFaultJSON = baseFaultJson;
            FaultTypeId = faultTypeId;
            FailureTypeId = failureTypeId;
            ActionId = actionId;
            ShortId = shortId;
            LongId = longId;
            FaultTypeText = faultTypeText;
            FailureTypeText = failureTypeText;
            ActionText = actionText;
            ShortText = shortText;
            LongText = longText;
            IsTranslationComplete = isTranslationComplete;
        }

        /// <summary>
        /// Records the profile's id in the cloud; the fault is not marked as changed.
        /// </summary>
        public void SetCloudBoatProfileId(string value)
        {
            Realm.Write(() =>
            {
                CloudBoatProfileId = value;
            });
        }

        public void SetIsDeleted(bool value)
        {
            // Stamps the change time but leaves IsSynced as it is.
            Realm.Write(() =>
            {
                IsDeleted = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        public void SetIsSynced(bool value)
        {
            // The change time is stamped on both true and false.
            Realm.Write(() =>
            {
                IsSynced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Takes the cloud's copy, with its own LastModifiedDate, and marks the fault synced. The
        /// cloud sends the time seen as UTC ticks.
        /// </summary>
        public void SetDataFromCloud(string userId, FaultViewModel data)
        {
            // A stored fault is changed in a transaction and keeps its Id. A fault not yet stored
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

        private void CopyFromCloud(string userId, FaultViewModel data)
        {
            UserId = userId;
            ProfileId = data.RealmBoatProfileId;
            FaultKey = data.FaultKey;
            FaultId = data.FaultId;
            IsUniversalFault = data.IsUniversalFault;
            SoftwareVersion = data.SoftwareVersion;
            EnginePosition = data.EnginePosition;
            // Built with a zero offset, so TimeStamp comes back at +00:00 whatever the device's
            // zone is.
            TimeStamp = new DateTimeOffset(data.Timestamp, TimeSpan.Zero);
            FaultCount = data.FaultCount;
            SetTranslations(data.BaseFaultJSON, data.FaultTypeId, data.FailureTypeId, data.ActionId, data.ShortId, data.LongId,
                data.FaultTypeText, data.FailureTypeText, data.ActionText, data.ShortText, data.LongText, data.IsTranslationComplete);
            IsSilenced = data.IsSilenced;
            IsBlocked = data.IsBlocked;
            // Unlike the master checklist item, a local soft delete is replaced by the cloud's
            // value.
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            // Marked synced because the values came from the cloud, with the cloud's
            // LastModifiedDate rather than the current time.
            IsSynced = true;
        }
    }
}
