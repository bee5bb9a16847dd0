using System;
using System.Globalization;
using GenericDataAccess;
using GenericDataAccess.Performance;
using RealmDAL.Models.Profile;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;

namespace RealmDAL.Models.Performance
{
    /// <summary>
    /// A timed run from rest up to Speed (mph) on a boat profile; Time is in milliseconds.
    /// </summary>
    [Explicit]
    public class RealmPerformanceRun : RealmObject, IPerformanceRun
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string ProfileId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public int Speed { get; set; }
        public int Time { get; set; }
        public string Notes { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        private RealmRepository<RealmPerformanceRun> _repo;

        /// <summary>
        /// The name of the run's boat, looked up on each read; null when the profile is gone.
        /// </summary>
        public string BoatName
        {
            get
            {
                if (ProfileId == null)
                {
                    return null;
                }
                return new RealmRepository<RealmBoatProfile>().FindByKey(ProfileId)?.BoatName;
            }
        }

        public DateTimeOffset TimestampLocal => Timestamp.ToLocalTime();

        /// <summary>
        /// The time in seconds, to one decimal, e.g. "4.5" for 4520 ms.
        /// </summary>
        public string TimeSec => (Time / 1000f).ToString("F1", CultureInfo.CurrentCulture);

        public void Save()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmPerformanceRun>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmPerformanceRun>();
            }
            _repo.Remove(this);
        }

        public void SetNotes(string value)
        {
            Realm.Write(() =>
            {
                Notes = value;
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
        /// Takes the cloud's copy, with its own LastModifiedDate, and marks the run synced. The
        /// cloud keeps the run's local clock time.
        /// </summary>
        public void SetDataFromCloud(string userId, PerformanceRunViewModel data)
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

        private void CopyFromCloud(string userId, PerformanceRunViewModel data)
        {
            UserId = userId;
            ProfileId = data.RealmBoatProfileId;
            Timestamp = data.Timestamp;
            Speed = data.Speed;
            Time = data.Time;
            Notes = data.Notes;
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            IsSynced = true;
        }
    }
}
