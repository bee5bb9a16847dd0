/*
 * Builds each kind of record this data layer stores, from checklists and moments to profiles,
 * faults and dealers. The caller saves the result through IDataObject.Save. lastModifiedDate is
 * the record's change stamp in UTC ticks. The CreateDuplicate methods take an existing record plus
 * the values the new one should carry.
 */
using System;
using GenericDataAccess.Checklist;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Dealer;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;

namespace GenericDataAccess
{
    /// <summary>
    /// Makes new, unsaved records of the local store.
    /// </summary>
    public interface IDataObjectFactory
    {
        IMasterChecklist CreateMasterChecklist(string userId, long lastModifiedDate, string name = null);
        /// <summary>
        /// priority sets the item's place in its master list's order and defaults to 0.
        /// </summary>
        IMasterChecklistItem CreateMasterChecklistItem(string userId, long lastModifiedDate, string name = null, int priority = 0, IMasterChecklist parent = null);
        /// <summary>
        /// A RealmDayChecklist keeps its master only as parent?.Id. A master that is not yet saved,
        /// or a null parent, leaves MasterChecklistId null, and Parent then returns null.
        /// </summary>
        IDayChecklist CreateDayChecklist(DateTimeOffset date, string userId, long lastModifiedDate, IMasterChecklist parent = null);
        /// <summary>
        /// check gives the item's starting Checked state, which ToggleChecked can later flip.
        /// </summary>
        IDayChecklistItem CreateDayChecklistItem(long lastModifiedDate, IDayChecklist parent = null, IMasterChecklistItem master = null, bool check = false);

        IMaintenanceLogEntry CreateMaintenanceLogEntry(DateTime date, string notes, int hours, int engineId, string profileId, string userId, long lastModifiedDate);
        IItemLogEntry CreateItemLogEntry(IMaintenanceLogEntry parent, bool replaced, bool inspected, string itemName, string userId, long lastModifiedDate);
        /// <summary>
        /// The nullable date and hours let the copy be made without a new value for either.
        /// </summary>
        IMaintenanceLogEntry CreateDuplicateMaintenanceLogEntry(IMaintenanceLogEntry original, DateTime? date, string notes, int? hours, long lastModifiedDate);

        /// <summary>
        /// rssi is the signal strength from which IDeviceInfo.Distance is estimated; it defaults to
        /// 0.
        /// </summary>
        IDeviceInfo CreateDeviceInfo(string name, string address, int rssi = 0);

        IFishMoment CreateFishMoment(string fishType, float fishSize, string userId, long lastModifiedDate);
        IFishMoment CreateDuplicateMoment(IFishMoment original, DateTimeOffset timestamp, string description, string imagePath, string fishType, float fishSize, long lastModifiedDate);
        IHazardMoment CreateHazardMoment(string buoyText, HazardType buoyIcon, string userId, long lastModifiedDate);
        IHazardMoment CreateDuplicateMoment(IHazardMoment original, DateTimeOffset timestamp, string description, string imagePath, string buoyText, HazardType buoyIcon, long lastModifiedDate);
        IMoment CreateGeoMoment(string userId, long lastModifiedDate);
        IMoment CreateDuplicateMoment(IMoment original, DateTimeOffset timestamp, string description, string imagePath, long lastModifiedDate);
        IPhotoMoment CreatePhotoMoment(string tags, string userId, long lastModifiedDate);
        IPhotoMoment CreateDuplicateMoment(IPhotoMoment original, DateTimeOffset timestamp, string description, string imagePath, string tags, long lastModifiedDate);
        /// <summary>
        /// Speed and rpm are passed as text, since ISpeedMoment keeps its peak speed and RPM as
        /// strings.
        /// </summary>
        ISpeedMoment CreateSpeedMoment(DateTime time, string description, double lat, double lon, string speed, string rpm, string userId, long lastModifiedDate);
        ISpeedMoment CreateDuplicateMoment(ISpeedMoment original, string description, long lastModifiedDate);
        /// <summary>
        /// The two fuel amounts are in liters and match IFuelMoment's StartingFuelLiters and
        /// FuelAdjustmentLiters.
        /// </summary>
        IFuelMoment CreateFuelMoment(DateTime time, string description, double lat, double lon, string boatProfile, double startingFuelInLiters,
            double fuelAdjustmentInLiters, string userId, long lastModifiedDate);
        IFuelMoment CreateDuplicateMoment(IFuelMoment original, DateTimeOffset timestamp, string description, string imagePath, long lastModifiedDate);

        IBoatProfile CreateBoatProfile(string moduleId, int engines, string boatName, string userId, long lastModifiedDate);
        /// <summary>
        /// engineId numbers the engine within the profile, from 1 to 4.
        /// </summary>
        IEngineInfo CreateEngineInfo(string profileId, int engineId, string userId, long lastModifiedDate);
        /// <summary>
        /// This takes no owner; SetOwningProfile later ties the module data to a profile.
        /// </summary>
        IModuleData CreateModuleData();

        IRealmFault CreateRealmFault(string baseFault, string profileId, string faultKey, int faultId, bool isUniversal, string software,
            int failureTypeId, int actionId, int shortId, int longId, int enginePosition, string failureTypeText, string faultTypeText,
            string actionText, string shortText, string longText, int faultTypeId, bool translationComplete, DateTimeOffset time, long lastModifiedDate,
            string id = "");

        /// <summary>
        /// userId defaults to "", which under IOwnedSyncable marks the run as shared by all users.
        /// CreatePreferredDealer has the same default.
        /// </summary>
        IPerformanceRun CreatePerformanceRunFromCloud(string id, IBoatProfile profile, DateTimeOffset timestamp, int speed, int time,
            string notes, long lastModifiedDate, string userId = "");

        IPreferredDealer CreatePreferredDealer(string id, string name, string address, string city, string state,
            string postal, string country, string phone, string url, double latitude, double longitude,
            long lastModifiedDate, string userId = "");
    }
}
