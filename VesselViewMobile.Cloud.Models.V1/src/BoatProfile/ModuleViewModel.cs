/*
 * Describes the wireless module tied to a boat profile through its serial number, hardware,
 * software, bootloader, calibration and radio identifiers, all held as strings. It is embedded as
 * ModuleData in both BoatProfileData and BoatProfileViewModel.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile
{
    public class ModuleViewModel
    {
        public string RealmId { get; set; }
        public string RealmBoatProfileId { get; set; }
        public string WirelessModuleSerialNumber { get; set; }
        public string WirelessModuleHardwareVersion { get; set; }
        public string MainAppVersion { get; set; }
        public string BootloaderVersion { get; set; }
        public string WirelessModuleSoftwareId { get; set; }
        public string WirelessModuleCalibrationId { get; set; }
        public string RadioModel { get; set; }
        public string RadioVersion { get; set; }
        public long LastModifiedDate { get; set; }
    }
}
