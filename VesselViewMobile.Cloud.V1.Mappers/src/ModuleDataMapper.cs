/*
 * Converts wireless-module records between the stored Realm model and the cloud ModuleViewModel in
 * both directions. MapToViewModel and MapToRealm copy the same eleven fields, mapping Id to
 * RealmId and ProfileId to RealmBoatProfileId, so the two are inverse field maps.
 * BoatProfileMapper uses MapToViewModel for a profile's nested module.
 */
using GenericDataAccess.Profile;
using RealmDAL.Models.Profile;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;

namespace VesselViewMobile.Cloud.V1.Mappers
{
    public static class ModuleDataMapper
    {
        /// <summary>
        /// Callers reaching this through BoatProfileMapper have already skipped a null ModuleData,
        /// but a direct call with null would throw on the first read.
        /// </summary>
        public static ModuleViewModel MapToViewModel(this IModuleData data)
        {
            // The `as` cast yields null for any IModuleData that is not a RealmModuleData, and the
            // first read below then throws, so only Realm-backed module data can be mapped.
            var realmData = data as RealmModuleData;

            return new ModuleViewModel
            {
                RealmBoatProfileId = realmData.ProfileId,
                WirelessModuleSerialNumber = realmData.WirelessModuleSerialNumber,
                WirelessModuleCalibrationId = realmData.WirelessModuleCalibrationID,
                MainAppVersion = realmData.MainAppVersion,
                BootloaderVersion = realmData.BootloaderVersion,
                WirelessModuleSoftwareId = realmData.WirelessModuleSoftwareID,
                WirelessModuleHardwareVersion = realmData.WirelessModuleHardwareVersion,
                RadioModel = realmData.RadioModel,
                RadioVersion = realmData.RadioVersion,
                RealmId = realmData.Id,
                LastModifiedDate = realmData.LastModifiedDate
            };
        }

        /// <summary>
        /// Builds a new RealmModuleData from the view model rather than updating an existing
        /// record. The CalibrationID and SoftwareID names change case between the two models, so a
        /// field added on one side must be added in both methods.
        /// </summary>
        public static RealmModuleData MapToRealm(this ModuleViewModel data)
        {
            return new RealmModuleData
            {
                Id = data.RealmId,
                ProfileId = data.RealmBoatProfileId,
                WirelessModuleSerialNumber = data.WirelessModuleSerialNumber,
                WirelessModuleCalibrationID = data.WirelessModuleCalibrationId,
                MainAppVersion = data.MainAppVersion,
                BootloaderVersion = data.BootloaderVersion,
                WirelessModuleSoftwareID = data.WirelessModuleSoftwareId,
                WirelessModuleHardwareVersion = data.WirelessModuleHardwareVersion,
                RadioModel = data.RadioModel,
                RadioVersion = data.RadioVersion,
                LastModifiedDate = data.LastModifiedDate
            };
        }
    }
}
