/*
 * Stores a hazard moment as a Realm object, with its kind and buoy icon each held as a number
 * behind an enum property. Save gives a new moment an Id before the repository stores it. The
 * setters change the stored object inside write transactions and stamp LastModifiedDate.
 * SetDataFromCloud copies the shared moment fields and, for a hazard view model, the buoy fields
 * too.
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
    /// A hazard on the water, with the buoy shown for it.
    /// </summary>
    [Explicit]
    public class RealmHazardMoment : RealmObject, IHazardMoment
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
        public string BuoyText { get; set; }

        /// <summary>
        /// The buoy icon is stored as its number.
        /// </summary>
        private int _buoyIcon { get; set; }

        /// <summary>
        /// As with Type, any stored number casts to HazardType, named or not.
        /// </summary>
        public HazardType BuoyIcon { get => (HazardType)_buoyIcon; set => _buoyIcon = (int)value; }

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
        private RealmRepository<RealmHazardMoment> _repo;

        [Preserve]
        public RealmHazardMoment()
        {
            // Sets the kind for a new moment. CopyFromCloud may replace it with the cloud's
            // number.
            Type = MomentType.Hazard;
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
                _repo = new RealmRepository<RealmHazardMoment>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmHazardMoment>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// The buoy's text, then the note.
        /// </summary>
        public string GetShareText(bool isMetric)
        {
            // A null text joins as empty and Trim removes the spare space. For example, BuoyText
            // "Rocks" with a null Description gives "Rocks", and both null give an empty string.
            return (BuoyText + " " + Description).Trim();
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
        /// Takes the cloud's copy, with its own LastModifiedDate, and marks the moment synced. The
        /// fields of this kind come from a HazardMomentViewModel.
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
            // Any other view model type leaves BuoyText and the icon as they were.
            var own = data as HazardMomentViewModel;
            if (own != null)
            {
                BuoyText = own.BuoyText;
                _buoyIcon = own.BuoyIcon;
            }
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            // Marked synced because the values came from the cloud, with the cloud's
            // LastModifiedDate.
            IsSynced = true;
        }
    }
}
