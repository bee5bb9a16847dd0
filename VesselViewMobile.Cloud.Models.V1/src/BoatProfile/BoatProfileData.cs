/*
 * Property bag for one boat profile, carried as Data in AddBoatProfileRequest, in
 * UpdateBoatProfileRequest and as list entries in SyncBoatProfilesRequest. It has no Id,
 * ShareCode, IsShared or created and modified-by fields, which only BoatProfileViewModel holds,
 * and it names the module by ModuleId where the view model uses ModuleAddress.
 */
namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile
{
    public class BoatProfileData
    {
        public string RealmId { get; set; }
        public string ModuleId { get; set; }
        public string HIN { get; set; }
        /// <summary>
        /// There is no constructor here, so ModuleData stays null unless it is set, unlike
        /// BoatProfileViewModel, which creates an empty ModuleViewModel.
        /// </summary>
        public ModuleViewModel ModuleData { get; set; }
        public string BoatName { get; set; }
        public double FuelOnBoard { get; set; }
        public double FuelRemaining { get; set; }
        public double OfflineFuel { get; set; }
        public double FuelUsed { get; set; }
        public bool FuelUsedResetPending { get; set; }
        public bool IsOfflineFuelAdded { get; set; }
        public double AverageFuelFlow { get; set; }
        public double FuelTankCapacity { get; set; }
        public int NumberOfEngines { get; set; }
        public string ActiveSensors { get; set; }
        public string BoatHouseBulletinData { get; set; }
        public double BoatHouseBulletinTopSpeed { get; set; }
        public int BoatHouseBulletinTopSpeedRPM { get; set; }
        public bool IsSetupComplete { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Held as a long, the same type as LastModifiedDate on BoatProfileViewModel and
        /// ModuleViewModel, not as a DateTime.
        /// </summary>
        public long LastModifiedDate { get; set; }
    }
}
