/*
 * Stores one engine's identity, specs, warranty, registration and maintenance data as a Realm
 * object, along with sync bookkeeping fields: UserId, IsDeleted, IsSynced and LastModifiedDate.
 * Save and Remove go through a repository that is created lazily and then reused. Each Set method
 * makes its change inside a Realm write transaction, so it expects an object already attached to a
 * realm. Local edits stamp LastModifiedDate with the current UTC ticks and clear IsSynced, while
 * SetDataFromCloud keeps the cloud timestamp and sets IsSynced to true.
 */
using System;
using GenericDataAccess;
using VesselViewMobile.Cloud.Models.V1.Models.Engine;
using GenericDataAccess.Profile;
using Realms;
using RealmDAL.Repository;

namespace RealmDAL.Models.Profile
{
    public class RealmEngineInfo : RealmObject, IEngineInfo
    {
        #region Interface GenericDataAccess.Profile.IEngineInfo
        /// <summary>
        /// Save fills this key with a new GUID string when it is null or empty, and
        /// SetDataFromCloud copies the cloud RealmId into it only for an unattached object whose Id
        /// is null.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }

        public string SoftwareId { get; set; }

        public string CalibrationId { get; set; }

        public string SerialNumber { get; set; }

        public bool IsVerifiedSerialNumber { get; set; }

        /// <summary>
        /// SetDataFromCloud fills this by casting the cloud value to double; the Set method stores
        /// the value as given.
        /// </summary>
        public double Runtime { get; set; }

        public string ProfileId { get; set; }

        public int EngineId { get; set; }

        public string Description { get; set; }

        public string ModelNumber { get; set; }

        public string HorsePower { get; set; }

        public string Displacement { get; set; }

        public string NumberOfCylinders { get; set; }

        public string GearRatio { get; set; }

        public string YearBuilt { get; set; }

        /// <summary>
        /// The three warranty dates are copied from the cloud as they come, so null there stays
        /// null here.
        /// </summary>
        public long? WarrantyStartDate { get; set; }

        public long? WarrantyEndDate { get; set; }

        public long? ExtendedWarrantyEndDate { get; set; }

        public string ExtendedWarrantyLevel { get; set; }

        public string RegistrationDealerNumber { get; set; }

        public string RegistrationCountry { get; set; }

        /// <summary>
        /// Holds the maintenance items as a raw JSON string copied from the cloud; nothing in this
        /// class parses it.
        /// </summary>
        public string MaintenanceItemsJSON { get; set; }


        /// <summary>
        /// The key is filled before the repository call, so a new engine with an empty Id is saved
        /// under a fresh GUID rather than an empty key.
        /// </summary>
        public void Save()
        {
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmEngineInfo>();
            }
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }

            _repo.Save(this);
        }

        /// <summary>
        /// Removes the Engine From Local DB
        /// </summary>
        public void Remove()
        {
            // Uses the same lazily created repository as Save, so calling Remove first still
            // works.
            if (_repo == null)
            {
                _repo = new RealmRepository<RealmEngineInfo>();
            }
            _repo.Remove(this);
        }

        public void SetCalibrationId(string calId)
        {
            // Trim('\0') strips NUL characters from both ends, so "ABC\0\0" is stored as "ABC",
            // and ?. keeps a null input null; clearing IsSynced marks the change as pending
            // upload.
            Realm.Write(() =>
            {
                CalibrationId = calId?.Trim('\0');
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        public void SetSoftwareId(string swId)
        {
            Realm.Write(() =>
            {
                SoftwareId = swId?.Trim('\0');
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        /// <summary>
        /// Unlike the two id setters, the serial is stored untrimmed. The verified flag falls back
        /// to false unless true is passed, so any serial set without it counts as unverified.
        /// </summary>
        public void SetSerialNumber(string serial, bool isVerifiedSerial = false)
        {
            Realm.Write(() =>
            {
                SerialNumber = serial;
                IsVerifiedSerialNumber = isVerifiedSerial;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        /// <summary>
        /// Follows the same pattern as the other local edits: the value is written, timestamped
        /// with UTC ticks and marked as not synced.
        /// </summary>
        public void SetRuntime(double time)
        {
            Realm.Write(() =>
            {
                Runtime = time;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
                IsSynced = false;
            });
        }

        /// <summary>
        /// Both branches make the same assignments. An attached object (Realm not null) is updated
        /// inside a write transaction, while an unattached one is assigned directly, and only that
        /// branch may fill Id. The cloud LastModifiedDate is kept instead of the current time, and
        /// IsSynced is set to true, so the copy is not treated as a local edit. ProfileId comes
        /// from the cloud's RealmBoatProfileId.
        /// </summary>
        public void SetDataFromCloud(string userId, EngineViewModel data)
        {
            if (Realm != null)
            {
                Realm.Write(() =>
                {
                    UserId = userId;
                    ProfileId = data.RealmBoatProfileId;
                    SoftwareId = data.SoftwareId;
                    CalibrationId = data.CalibrationId;
                    SerialNumber = data.SerialNumber;
                    IsVerifiedSerialNumber = data.IsVerifiedSerialNumber;
                    Runtime = (double)data.Runtime;
                    EngineId = data.EngineId;
                    LastModifiedDate = data.LastModifiedDate;
                    IsSynced = true;
                    Description = data.Description;
                    ModelNumber = data.ModelNumber;
                    HorsePower = data.HorsePower;
                    Displacement = data.Displacement;
                    NumberOfCylinders = data.NumberOfCylinders;
                    GearRatio = data.GearRatio;
                    YearBuilt = data.YearBuilt;
                    WarrantyStartDate = data.WarrantyStartDate;
                    WarrantyEndDate = data.WarrantyEndDate;
                    ExtendedWarrantyEndDate = data.ExtendedWarrantyEndDate;
                    ExtendedWarrantyLevel = data.ExtendedWarrantyLevel;
                    RegistrationDealerNumber = data.RegistrationDealerNumber;
                    RegistrationCountry = data.RegistrationCountry;
                    MaintenanceItemsJSON = data.MaintenanceItemsJSON;
                });
            }
            else
            {
                // The key is assigned only while it is still null, so an Id that already exists is
                // never replaced by the cloud RealmId.
                if (Id == null)
                    Id = data.RealmId;
                UserId = userId;
                ProfileId = data.RealmBoatProfileId;
                SoftwareId = data.SoftwareId;
                CalibrationId = data.CalibrationId;
                SerialNumber = data.SerialNumber;
                IsVerifiedSerialNumber = data.IsVerifiedSerialNumber;
                Runtime = (double)data.Runtime;
                EngineId = data.EngineId;
                LastModifiedDate = data.LastModifiedDate;
                IsSynced = true;
                Description = data.Description;
                ModelNumber = data.ModelNumber;
                HorsePower = data.HorsePower;
                Displacement = data.Displacement;
                NumberOfCylinders = data.NumberOfCylinders;
                GearRatio = data.GearRatio;
                YearBuilt = data.YearBuilt;
                WarrantyStartDate = data.WarrantyStartDate;
                WarrantyEndDate = data.WarrantyEndDate;
                ExtendedWarrantyEndDate = data.ExtendedWarrantyEndDate;
                ExtendedWarrantyLevel = data.ExtendedWarrantyLevel;
                RegistrationDealerNumber = data.RegistrationDealerNumber;
                RegistrationCountry = data.RegistrationCountry;
                MaintenanceItemsJSON = data.MaintenanceItemsJSON;
            }
        }

        #endregion


        #region IBoatProfileCloud
        /// <summary>
        /// Id of the Boat Profile in the Cloud
        /// </summary>
        public string CloudBoatProfileId { get; set; }

        /// <summary>
        /// Sets the Id of the Boat Profile in the Cloud
        /// </summary>
        /// <param name="value">The new Cloud Boat Profile ID</param>
        public void SetCloudBoatProfileId(string value)
        {
            // Leaves LastModifiedDate and IsSynced unchanged, unlike most other setters.
            Realm.Write(() =>
            {
                CloudBoatProfileId = value;
            });
        }

        /// <summary>
        ///  The LOCAL ID of the user
        /// </summary>
        public string UserId { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsSynced { get; set; }

        public long LastModifiedDate { get; set; }


        /// <summary>
        /// Sets the Local UserID
        /// </summary>
        public void SetUserId(string value)
        {
            // Stamps the current UTC ticks but leaves IsSynced as it is.
            Realm.Write(() =>
            {
                UserId = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Sets the deleted state of the engine
        /// </summary>
        public void SetIsDeleted(bool value)
        {
            // This only sets a flag; the stored record stays until Remove is called. IsSynced is
            // not cleared here.
            Realm.Write(() =>
            {
                IsDeleted = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Sets the IsSync value
        /// </summary>
        public void SetIsSynced(bool value)
        {
            // Setting the flag also moves LastModifiedDate to the current UTC ticks.
            Realm.Write(() =>
            {
                IsSynced = value;
                LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// Writes exactly the given value and changes no other field.
        /// </summary>
        public void SetLastModifiedDate(long value)
        {
            Realm.Write(() =>
            {
                LastModifiedDate = value;
            });
        }

        /// <summary>
        /// Stays null until the first call to Save or Remove creates it; later calls reuse the same
        /// instance.
        /// </summary>
        private RealmRepository<RealmEngineInfo> _repo;
        #endregion
    }
}
