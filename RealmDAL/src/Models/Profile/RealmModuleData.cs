/*
 * A persisted Realm record of a boat's wireless module: serial number, hardware, firmware and
 * radio versions, together with sync bookkeeping. It is tied to a local profile through ProfileId
 * and to the cloud profile through CloudBoatProfileId. Save and Remove go through a
 * RealmRepository that is created lazily and kept in _repo. The Set* methods change single fields
 * inside a Realm write transaction, so they need an object that is already stored.
 * SetDataFromCloud copies a ModuleViewModel onto either a stored or an unmanaged object and marks
 * it as synced.
 */
using System;
using Newtonsoft.Json;
using Realms;
using RealmDAL.Repository;

using GenericDataAccess.Profile;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;
using Xamarin.Forms;
using System.Collections.Generic;
using GenericDataAccess;

namespace RealmDAL.Models.Profile
{
    public class RealmModuleData: RealmObject, IDataObject, IModuleData, IBoatProfileCloud
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string WirelessModuleSerialNumber { get; set; }
        public string WirelessModuleHardwareVersion { get; set; }
        public string MainAppVersion { get; set; }
        public string BootloaderVersion { get; set; }
        public string WirelessModuleSoftwareID { get; set; }
        public string WirelessModuleCalibrationID { get; set; }
        public string RadioModel { get; set; }
        public string RadioVersion { get; set; }
        public bool Uploaded { get; set; }
        public double FuelOnBoard { get; set; }

        public string ProfileId { get; set; }
        public string CloudBoatProfileId { get; set; }
        public string UserId { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynced { get; set; }
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Built on the first Save or Remove and reused afterwards for this instance.
        /// </summary>
        private RealmRepository<RealmModuleData> _repo;

        public RealmModuleData()
        {
            // Starts every new module record with Uploaded set to false.
            Uploaded = false;
        }

        /// <summary>
        /// Store this object to the database
        /// </summary>
        public void Save()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmModuleData>();
            // A new GUID string becomes the primary key when Id is null or empty, so the record
            // always has a key before the repository saves it.
            if (String.IsNullOrEmpty(Id))
            {
                Id = System.Guid.NewGuid().ToString();
            }
            _repo.Save(this);
        }

        /// <summary>
        /// Remove this object from the database
        /// </summary>
        public void Remove()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmModuleData>();

            _repo.Remove(this);
        }

        /// <summary>
        /// Sets the CloudBoatProfileId
        /// </summary>
        /// <param name="value">string</param>
        public void SetCloudBoatProfileId(string value)
        {
            // Only the cloud link changes here. LastModifiedDate is left alone, unlike the UserId,
            // IsDeleted and IsSynced setters.
            Realm.Write(() =>
            {
                this.CloudBoatProfileId = value;
            });
        }

        /// <summary>
        /// Sets the UserId
        /// </summary>
        /// <param name="value">string</param>
        public void SetUserId(string value)
        {
            Realm.Write(() =>
            {
                this.UserId = value;
                // The stamp is a count of 100-nanosecond ticks in UTC, so a change made one second
                // later stores a value 10,000,000 larger.
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// sets the isdeleted based on what is passed
        /// </summary>
        /// <param name="value">bool</param>
        public void SetIsDeleted(bool value)
        {
            Realm.Write(() =>
            {
                this.IsDeleted = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        /// <summary>
        /// sets the isSynced based on what is passed
        /// </summary>
        /// <param name="value">bool</param>
        public void SetIsSynced(bool value)
        {
            Realm.Write(() =>
            {
                this.IsSynced = value;
                this.LastModifiedDate = DateTime.Now.ToUniversalTime().Ticks;
            });
        }

        public void SetLastModifiedDate(long value)
        {
            Realm.Write(() =>
            {
                this.LastModifiedDate = value;
            });
        }

        /// <summary>
        /// Set the data owner
        /// </summary>
        /// <param name="profileId"></param>
        public void SetOwningProfile(string profileId)
        {
            // Unlike the other setters, this assigns directly, with no write transaction and no
            // timestamp change.
            ProfileId = profileId;
        }

        /// <summary>
        /// Set the module based on module view model data
        /// </summary>
        /// <param name="userId">string</param>
        /// <param name="data">MOdule View MOdel</param>
        public void SetDataFromCloud(string userId, ModuleViewModel data)
        {
            // A stored object must be changed inside a write transaction. The unmanaged branch
            // sets the same fields directly and may also take its Id from the cloud data.
            if (this.Realm != null)
            {
                this.Realm.Write(() =>
                {
                    // Only the profile link, the version fields, the timestamp, the sync flag and
                    // the user are copied. Uploaded, FuelOnBoard and CloudBoatProfileId keep their
                    // current values.
                    this.ProfileId = data.RealmBoatProfileId;
                    this.WirelessModuleSerialNumber = data.WirelessModuleSerialNumber;
                    this.WirelessModuleHardwareVersion = data.WirelessModuleHardwareVersion;
                    this.MainAppVersion = data.MainAppVersion;
                    this.BootloaderVersion = data.BootloaderVersion;
                    this.WirelessModuleSoftwareID = data.WirelessModuleSoftwareId;
                    this.WirelessModuleCalibrationID = data.WirelessModuleCalibrationId;
                    this.RadioModel = data.RadioModel;
                    this.RadioVersion = data.RadioVersion;
                    this.LastModifiedDate = data.LastModifiedDate;
                    this.IsSynced = true;
                    this.UserId = userId;
                });
            }
            else
            {
                // The cloud RealmId is used only when no Id is set, so the record keeps the same
                // key as its cloud copy.
                if (this.Id == null)
                {
                    this.Id = data.RealmId;
                }
                this.ProfileId = data.RealmBoatProfileId;
                this.WirelessModuleSerialNumber = data.WirelessModuleSerialNumber;
                this.WirelessModuleHardwareVersion = data.WirelessModuleHardwareVersion;
                this.MainAppVersion = data.MainAppVersion;
                this.BootloaderVersion = data.BootloaderVersion;
                this.WirelessModuleSoftwareID = data.WirelessModuleSoftwareId;
                this.WirelessModuleCalibrationID = data.WirelessModuleCalibrationId;
                this.RadioModel = data.RadioModel;
                this.RadioVersion = data.RadioVersion;
                // The cloud timestamp is kept rather than the current time, and IsSynced is set to
                // true, so the local record matches the cloud version it was copied from.
                this.LastModifiedDate = data.LastModifiedDate;
                this.IsSynced = true;
                this.UserId = userId;

            }
        }
    }
}
