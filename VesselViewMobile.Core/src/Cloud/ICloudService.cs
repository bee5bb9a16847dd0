/*
 * Declares the app's cloud contract: sign-in and sign-out, dealer and location lookups, fault
 * decoding, engine serial checks, push registration, and sync calls that take local
 * GenericDataAccess records and return cloud view models. Nearly all members are asynchronous,
 * while the properties and GetEngineMessageData are read synchronously. Sync checks take the
 * last-sync date as a string.
 */
using System.Collections.Generic;

using System.Threading.Tasks;
using VesselViewMobile.Cloud.Models.V1.Models;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;
using VesselViewMobile.Cloud.Models.V1.Models.Configuration;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;
using VesselViewMobile.Cloud.Models.V1.Models.Engine;
using VesselViewMobile.Cloud.Models.V1.Models.Faults;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;
using VesselViewMobile.Cloud.Models.V1.Models.Moment.Responses;
using VesselViewMobile.Cloud.Models.V1.Models.PerformanceRun;
using VesselViewMobile.Cloud.Models.V1.Models.PreferredDealer;
using VesselViewMobile.Cloud.Models.V1.Models.Updates.Responses;
using VesselViewMobile.Cloud.Models.V1.Models.UserProfile;
using VesselViewMobile.Core.Cloud.Models;
using GenericDataAccess.Checklist;
using GenericDataAccess.Dealer;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Settings;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using Newtonsoft.Json.Linq;
using VesselViewMobile.Core.Push;

namespace VesselViewMobile.Core.Cloud
{
    public interface ICloudService
    {
        #region Methods

        /// <summary>
        /// Returns a success flag and an error message together as a named tuple. Its silent
        /// parameter mirrors the one on IAuthenticationService.SignInAsync.
        /// </summary>
        Task<(bool successful, string errorMessage)> LoginAsync(bool silent = false);
        bool IsUserAuthenticated { get; }

        string UserId { get; }

        string UserProvider { get; }

        string AppVersion { get; }

        string GoogleApiKey { get; }

        void SetParent(object parent);

        Task LogOut();

        Task<List<Dealer>> GetDealers(double latitude, double longitude);

        Task<List<Dealer>> GetSpecialDealers();

        Task<GoogleLocation> GetLocationFromQuery(string queryString);

        Task<DealerInfo> GetDealerById(string dealerId);

        /// <summary>
        /// Takes the device-side IFault plus a software version string.
        /// </summary>
        Task<Fault> DecodeFault(IFault fault, string softwareVersion);

        Task RefreshFault(IRealmFault fault);

        Task SendDeviceInfo(string deviceId);

        Task SendApplicationStart();

        Task SendApplicationConnection();

        /// <summary>
        /// Gives only a bool for a serial number. GetEngineMaintenanceSpecs takes the same serial
        /// string and returns that engine's maintenance data.
        /// </summary>
        Task<bool> ValidateEngineSerialNumber(string engineSerialNumber);

        Task<EngineMaintenance> GetEngineMaintenanceSpecs(string engineSerialNumber);

        EngineMessage GetEngineMessageData();

        /// <summary>
        /// Each Sync method maps one local record type to a list of cloud models, for example
        /// IPreferredDealer in and PreferredDealerViewModel out. SyncUserSettings takes a single
        /// IUserSettings instead of a list.
        /// </summary>
        Task<List<PreferredDealerViewModel>> SyncPreferredDealers(List<IPreferredDealer> preferredDealers);

        Task<List<BoatProfileViewModel>> SyncBoatProfiles(List<IBoatProfile> boatProfiles);

        Task<List<EngineProfile>> SyncEngineInfos(List<IEngineInfo> syncEngines);

        Task<List<MaintenanceProfile>> SyncMaintenanceLogs(List<IMaintenanceLogEntry> logs);

        UserProfileData UserProfile { get; }

        Task<bool> UpdateUserProfile(string firstName, string lastName, bool spamMe);

        Task<List<PerformanceRunViewModel>> SyncPerformanceRuns(List<IPerformanceRun> performanceRuns);

        Task<List<ChecklistViewModel>> SyncChecklists(List<IMasterChecklist> checklists);

        Task<List<DayChecklistViewModel>> SyncDayChecklists(List<IDayChecklist> lists);

        Task<SettingsViewModel> SyncUserSettings(IUserSettings settings);

        /// <summary>
        /// All moments sync in one call across six lists, one per moment kind, and return a single
        /// UserMomentsResponse.
        /// </summary>
        Task<UserMomentsResponse> SyncMoments(List<IFishMoment> fish, List<IMoment> geo, List<IHazardMoment> haz, List<IPhotoMoment> photo,
           List<ISpeedMoment> speed, List<IFuelMoment> fuel);

        /// <summary>
        /// Unlike CheckSyncNeeded, which names the data kind by eSyncType, this check also receives
        /// the boat profiles themselves.
        /// </summary>
        Task<bool> CheckBoatProfilesSyncNeeded(List<IBoatProfile> boatProfiles, string lastSyncDate);
        Task<bool> CheckSyncNeeded(eSyncType syncType, string lastSyncDate);
        Task<List<FaultProfile>> SyncFaults(List<IRealmFault> faults);

        Task<UpdateCheckResponse> CheckForUpdates();

        /// <summary>
        /// RegisterForPush, UpdatePush and PushReadReciept report success as a bool, while
        /// CheckPushToken and CheckPushDataForUpdate return plain Tasks.
        /// </summary>
        Task<bool> RegisterForPush(string token, PushPlatform pushPlatform);

        Task<bool> UpdatePush();

        Task<bool> PushReadReciept(int pushNotificationId, string action, string token);
        Task CheckPushToken(string token, PushPlatform platform);
        Task CheckPushDataForUpdate();
        #endregion
    }
}
