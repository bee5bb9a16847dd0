using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;

namespace GenericDataAccess.Profile
{
    /// <summary>
    /// The wireless module's versions as read from it, kept with the profile it belongs to.
    /// </summary>
    public interface IModuleData : IDataObject
    {
        string WirelessModuleSerialNumber { get; set; }
        string WirelessModuleHardwareVersion { get; set; }
        string MainAppVersion { get; set; }
        string BootloaderVersion { get; set; }
        string WirelessModuleSoftwareID { get; set; }
        string WirelessModuleCalibrationID { get; set; }
        string RadioModel { get; set; }
        string RadioVersion { get; set; }
        void SetOwningProfile(string profileId);
        void SetDataFromCloud(string userId, ModuleViewModel data);
    }
}
