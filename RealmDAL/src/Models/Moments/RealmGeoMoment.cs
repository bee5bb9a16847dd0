/*
 * Stores a place-marking moment as a Realm object, with its kind held as a number behind Type.
 * Save gives a new moment an Id before the repository stores it. The setters change the stored
 * object inside write transactions and stamp LastModifiedDate. SetDataFromCloud copies the shared
 * moment fields from a cloud view model.
 */
using System;
using GenericDataAccess;
using GenericDataAccess.Moments;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;

namespace RealmDAL.Models.Moments
{
    /// <summary>
    /// A moment that marks a place.
    /// </summary>
    [Explicit]
    public class RealmGeoMoment : RealmObject, IMoment
    {
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// The kind is stored as its number.
        /// </summary>
        private int _type { get; set; }

        /// <summary>
        /// Casts through _type, so any stored number is accepted, even one with no named
        /// MomentType.
        /// </summary>
        public MomentType Type { get => (MomentType)_type; set => _type = (int)value; }
        public DateTimeOffset TimeStamp { get; set; }
        /// <summary>
        /// The same instant as TimeStamp, shown in the device's zone.
        /// </summary>
        public DateTimeOffset TimeStampLocal => TimeStamp.ToLocalTime();
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }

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
        private RealmRepository<RealmGeoMoment> _repo;

        [Preserve]
        public RealmGeoMoment()
        {
            // Sets the kind for a new moment. CopyFromCloud may replace it with the cloud's
            // number.
            Type = MomentType.Geo;
        }

        public void Save()
        {
            // Only a null or empty Id gets a fresh Guid.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmGeoMoment>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmGeoMoment>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// The note is what is shared.
        /// </summary>
        public string GetShareText(bool isMetric)
        {
            // The unit flag makes no difference here, and a null Description is returned as null.
            return Description;
        }

        public void SetIsDeleted(bool value)
        {
            // A stored object is needed, since Realm is null until then. IsSynced is left as it
            // is.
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
        /// Takes the cloud's copy, with its own LastModifiedDate, and marks the moment synced.
        /// </summary>
        public void SetDataFromCloud(string userId, BaseMomentViewModel data)
        {
            // A stored moment keeps its Id. One not yet stored takes the cloud's RealmId, and only
            // when it has no Id.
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

        private void CopyFromCloud(string userId, BaseMomentViewModel data)
        {
            UserId = userId;
            _type = data.MomentType;
            TimeStamp = data.TimeStamp;
            Latitude = data.Latitude;
            Longitude = data.Longitude;
            Description = data.Description;
            ImagePath = data.ImagePath;
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            // Marked synced because the values came from the cloud, with the cloud's
            // LastModifiedDate.
            IsSynced = true;
        }
    }
}
