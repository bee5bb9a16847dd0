/*
 * A boat profile as stored and synced: its identity, engine count, fuel figures, sensors, bulletin
 * data, faults and module data. Every property is read-only here, and each change goes through its
 * Set method. SetDataFromCloud takes in the cloud's copy for a user. Engines are reached by number
 * through GetEngineInfo.
 */
using System;
using System.Collections.Generic;
using GenericDataAccess.Faults;
using VesselViewMobile.Cloud.Models.V1.Models.BoatProfile;

namespace GenericDataAccess.Profile
{
    /// <summary>
    /// A boat as the app knows it: its module, engines, fuel and what the module reported.
    /// </summary>
    public interface IBoatProfile : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        /// <summary>
        /// This is the profile's id in the cloud, set by SetCloudId. Records that implement
        /// IBoatProfileCloud keep it as CloudBoatProfileId.
        /// </summary>
        string CloudId { get; }
        string ModuleId { get; }
        string BoatName { get; }
        string HIN { get; }
        int NumberOfEngines { get; }
        bool IsSetupComplete { get; }
        double FuelOnboard { get; }
        double FuelRemaining { get; }
        double FuelUsed { get; }
        double OfflineFuel { get; }
        bool FuelUsedResetPending { get; }
        bool IsOfflineFuelAdded { get; }
        double AverageFuelFlow { get; }
        double FuelTankCapacity { get; }
        string ActiveSensors { get; }
        string BoatHouseBulletinData { get; }
        double BoatHouseBulletinTopSpeed { get; }
        int BoatHouseBulletinTopSpeedRPM { get; }
        List<IRealmFault> Faults { get; }
        /// <summary>
        /// These are the faults marked by IRealmFault.IsBlocked.
        /// </summary>
        List<IRealmFault> BlockedFaults { get; }
        IModuleData ModuleData { get; }
        /// <summary>
        /// engineId runs from 1 to 4, as IEngineInfo numbers engines.
        /// </summary>
        IEngineInfo GetEngineInfo(int engineId);

        void SetBoatName(string name);
        void SetModuleId(string moduleId);
        void SetNumberOfEngines(int engines);
        void SetSetupComplete(bool value);
        void SetLastConnection(DateTimeOffset timestamp);
        void SetFuelOnboard(double fuel);
        void SetFuelRemaining(double fuel);
        void SetFuelUsed(double fuel);
        void SetOfflineFuel(double fuel);
        void SetFuelUsedResetPending(bool resetPending);
        void SetOfflineFuelAdded(bool fuelAdded);
        void SetAverageFuelFlow(double fuelFlow);
        void SetFuelTankCapacity(double value);
        void SetActiveSensors(string activeSensors);
        /// <summary>
        /// The bulletin data, its top speed and the RPM at that speed are set together in one call.
        /// </summary>
        void SetBoatHouseBulletinData(string bulletinData, double topSpeed, int topSpeedRPM);
        void SetCloudId(string value);
        void SetDataFromCloud(string userId, BoatProfileViewModel data);
    }
}
