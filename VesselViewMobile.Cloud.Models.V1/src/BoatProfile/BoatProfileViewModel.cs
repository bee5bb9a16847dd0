/*
 * Full shape of a boat profile as it comes back in BoatProfileResponse,
 * AddSharedBoatProfileResponse and UserBoatProfilesResponse. It repeats the fuel, sensor, bulletin
 * and setup fields of BoatProfileData and adds an Id, a ShareCode, an IsShared flag and created
 * and modified-by fields.
 */
using System;

namespace VesselViewMobile.Cloud.Models.V1.Models.BoatProfile
{
    public class BoatProfileViewModel
    {
        public string Id { get; set; }
        public string RealmId { get; set; }
        public string ModuleAddress { get; set; }
        public ModuleViewModel ModuleData { get; set; }
        public string HIN { get; set; }
        public string ShareCode { get; set; }
        public string BoatName { get; set; }
        public double FuelOnBoard { get; set; }
        public double FuelRemaining { get; set; }
        public double FuelUsed { get; set; }
        public bool FuelUsedResetPending { get; set; }
        public double OfflineFuel { get; set; }
        public bool IsOfflineFuelAdded { get; set; }
        public double AverageFuelFlow { get; set; }
        public double FuelTankCapacity { get; set; }
        public int NumberOfEngines { get; set; }
        public string ActiveSensors { get; set; }
        public string BoatHouseBulletinData { get; set; }
        public double BoatHouseBulletinTopSpeed { get; set; }
        public int BoatHouseBulletinTopSpeedRPM { get; set; }
        public bool IsSetupComplete { get; set; }
        /// <summary>
        /// CreatedDate is a DateTime while LastModifiedDate is a long, so comparing the two
        /// timestamps needs a conversion first.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public long LastModifiedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public bool IsShared { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Creating an empty ModuleViewModel here means ModuleData is not null on a freshly built
        /// instance, so its fields can be set without a null check. A caller can still assign null
        /// through the public setter.
        /// </summary>
        public BoatProfileViewModel()
        {
            ModuleData = new ModuleViewModel();
        }
    }
}
