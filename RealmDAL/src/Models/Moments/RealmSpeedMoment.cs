/*
 * Holds one top-speed moment as a Realm record and turns its stored speed into share text. The
 * peak speed stays as text in miles per hour and is converted only when it is read, through
 * GetFormattedSpeed, which GetShareText builds on. Save and Remove hand the object to a
 * repository, while the Set methods change a record that a Realm already manages. SetDataFromCloud
 * takes a cloud copy either inside a write or straight onto a detached object, keeping the cloud's
 * change time.
 */
using System;
using System.Globalization;
using GenericDataAccess;
using GenericDataAccess.Moments;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;

namespace RealmDAL.Models.Moments
{
    /// <summary>
    /// The top speed of an outing, kept as text in miles per hour, with the RPM at that speed.
    /// </summary>
    [Explicit]
    public class RealmSpeedMoment : RealmObject, ISpeedMoment
    {
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// The kind is stored as its number.
        /// </summary>
        private int _type { get; set; }

        /// <summary>
        /// The number is cast as it is, with no range check, so an unknown stored value still reads
        /// back as a MomentType.
        /// </summary>
        public MomentType Type { get => (MomentType)_type; set => _type = (int)value; }
        public DateTimeOffset TimeStamp { get; set; }
        public DateTimeOffset TimeStampLocal => TimeStamp.ToLocalTime();
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// Miles per hour, as text.
        /// </summary>
        public string PeakSpeed { get; set; }
        public string RPMAtPeakSpeed { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        private RealmRepository<RealmSpeedMoment> _repo;

        [Preserve]
        public RealmSpeedMoment()
        {
            // A new object starts as a speed moment; CopyFromCloud can later overwrite the kind
            // with the cloud's number.
            Type = MomentType.Speed;
        }

        public void Save()
        {
            // A fresh GUID is assigned only when Id is null or empty, so saving again keeps the
            // same primary key.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmSpeedMoment>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmSpeedMoment>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// The peak speed in the unit named ("Knots" or "KPH", else miles per hour as stored), to
        /// one decimal.
        /// </summary>
        public string GetFormattedSpeed(string speedUnit)
        {
            double mph;
            // Text that does not parse as an invariant-culture number, null included, is returned
            // unchanged for every unit.
            if (!double.TryParse(PeakSpeed, NumberStyles.Float, CultureInfo.InvariantCulture, out mph))
            {
                return PeakSpeed;
            }
            switch (speedUnit)
            {
                case "Knots":
                    // For example, a stored "50" gives 50 × 0.868976 = 43.4488, shown as "43.4";
                    // the F1 format uses the current culture.
                    return (mph * KnotsPerMph).ToString("F1");
                case "KPH":
                    // For example, "50" gives 50 × 1.609344 = 80.4672, shown as "80.5".
                    return (mph * KphPerMph).ToString("F1");
                default:
                    // Any other unit, "MPH" included, returns the stored text without rounding.
                    return PeakSpeed;
            }
        }

        /// <summary>
        /// E.g. "52.3 MPH at 5400 RPM".
        /// </summary>
        public string GetShareText(string speedUnit)
        {
            // Only "Knots" and "KPH" are named in the text, upper-cased, so "Knots" gives for
            // example "43.4 KNOTS at 5400 RPM"; any other unit is labelled MPH.
            var unit = speedUnit == "Knots" || speedUnit == "KPH" ? speedUnit.ToUpperInvariant() : "MPH";
            var text = GetFormattedSpeed(speedUnit) + " " + unit;
            if (!string.IsNullOrEmpty(RPMAtPeakSpeed))
            {
                text += " at " + RPMAtPeakSpeed + " RPM";
            }
            return text;
        }

        public string GetShareText(bool isMetric)
        {
            // Passing false selects "MPH", so the stored speed is shown as it is.
            return GetShareText(isMetric ? "KPH" : "MPH");
        }

        private const double KnotsPerMph = 0.868976;
        private const double KphPerMph = 1.609344;

        public void SetIsDeleted(bool value)
        {
            // Realm must be non-null here, so these setters need an object that a Realm already
            // manages.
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
                // Marking the moment synced also refreshes LastModifiedDate to now.
                IsSynced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Takes the cloud's copy, with its own LastModifiedDate, and marks the moment synced. The
        /// fields of this kind come from a SpeedMomentViewModel.
        /// </summary>
        public void SetDataFromCloud(string userId, BaseMomentViewModel data)
        {
            if (Realm != null)
            {
                Realm.Write(() => CopyFromCloud(userId, data));
            }
            else
            {
                // Only a detached object with a null Id takes the cloud RealmId; an empty string
                // counts as set, and a managed object keeps its primary key.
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
            // When the data is not a SpeedMomentViewModel, PeakSpeed and RPMAtPeakSpeed keep their
            // current values.
            var own = data as SpeedMomentViewModel;
            if (own != null)
            {
                PeakSpeed = own.PeakSpeed;
                RPMAtPeakSpeed = own.RPMAtPeakSpeed;
            }
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            IsSynced = true;
        }
    }
}
