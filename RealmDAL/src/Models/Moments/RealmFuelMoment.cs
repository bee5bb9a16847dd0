using System;
using GenericDataAccess;
using GenericDataAccess.Moments;
using RealmDAL.Repository;
using Realms;
using VesselViewMobile.Cloud.Models.V1.Models.Moment;

namespace RealmDAL.Models.Moments
{
    /// <summary>
    /// Fuel put in a boat: the fuel on board before and the amount added, in liters.
    /// </summary>
    [Explicit]
    public class RealmFuelMoment : RealmObject, IFuelMoment
    {
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// The kind is stored as its number.
        /// </summary>
        private int _type { get; set; }

        public MomentType Type { get => (MomentType)_type; set => _type = (int)value; }
        public DateTimeOffset TimeStamp { get; set; }
        public DateTimeOffset TimeStampLocal => TimeStamp.ToLocalTime();
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// The boat profile, here and in the cloud.
        /// </summary>
        public string RealmBoatProfileId { get; set; }
        public string CloudBoatProfileId { get; set; }
        public double StartingFuelLiters { get; set; }
        public double FuelAdjustmentLiters { get; set; }

        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// UTC ticks of the last change.
        /// </summary>
        public long LastModifiedDate { get; set; }

        private RealmRepository<RealmFuelMoment> _repo;

        [Preserve]
        public RealmFuelMoment()
        {
            Type = MomentType.Fuel;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmFuelMoment>();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmFuelMoment>();
            }
            _repo.Remove(this);
        }

        /// <summary>
        /// The fuel added in the unit named: "GAL" (US gallons), "(imp.)GAL" (imperial gallons),
        /// else liters; then the note.
        /// </summary>
        public string GetShareText(string volumeUnit)
        {
            var amount = FuelAdjustmentLiters;
            if (volumeUnit == "(imp.)GAL")
            {
                amount = FuelAdjustmentLiters / LitersPerImperialGallon;
            }
            else if (volumeUnit == "GAL")
            {
                amount = FuelAdjustmentLiters / LitersPerGallon;
            }
            return (amount.ToString("F1") + " " + volumeUnit + " " + Description).Trim();
        }

        public string GetShareText(bool isMetric)
        {
            return GetShareText(isMetric ? "L" : "GAL");
        }

        /// <summary>
        /// Records the profile's id in the cloud; the moment is not marked as changed.
        /// </summary>
        public void SetCloudBoatProfileId(string value)
        {
            Realm.Write(() =>
            {
                CloudBoatProfileId = value;
            });
        }

        private const double LitersPerGallon = 3.785411784;
        private const double LitersPerImperialGallon = 4.54609;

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
        /// Takes the cloud's copy, with its own LastModifiedDate, and marks the moment synced. The
        /// fields of this kind come from a FuelMomentViewModel.
        /// </summary>
        public void SetDataFromCloud(string userId, BaseMomentViewModel data)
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

        private void CopyFromCloud(string userId, BaseMomentViewModel data)
        {
            UserId = userId;
            _type = data.MomentType;
            TimeStamp = data.TimeStamp;
            Latitude = data.Latitude;
            Longitude = data.Longitude;
            Description = data.Description;
            ImagePath = data.ImagePath;
            var own = data as FuelMomentViewModel;
            if (own != null)
            {
                RealmBoatProfileId = own.RealmBoatProfileId;
                CloudBoatProfileId = own.BoatProfileId;
                StartingFuelLiters = own.StartingFuelLiters;
                FuelAdjustmentLiters = own.FuelAdjustmentLiters;
            }
            IsDeleted = data.IsDeleted;
            LastModifiedDate = data.LastModifiedDate;
            IsSynced = true;
        }
    }
}
