/*
 * One engine of a boat profile as stored and synced: the ids and readings taken from it, its
 * specifications, warranty and registration, and its maintenance items as JSON. Only the software
 * id, calibration id, serial number and runtime have setters here. All fields can come in through
 * SetDataFromCloud.
 */
using VesselViewMobile.Cloud.Models.V1.Models.Engine;

namespace GenericDataAccess.Profile
{
    /// <summary>
    /// One engine of a boat profile (EngineId 1 to 4), with what was read from it and its
    /// registration.
    /// </summary>
    public interface IEngineInfo : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable, IBoatProfileCloud
    {
        string Id { get; }
        int EngineId { get; }
        string SoftwareId { get; }
        string CalibrationId { get; }
        string SerialNumber { get; }
        bool IsVerifiedSerialNumber { get; }
        double Runtime { get; }
        string Description { get; }
        string ModelNumber { get; }
        string HorsePower { get; }
        string Displacement { get; }
        string NumberOfCylinders { get; }
        string GearRatio { get; }
        string YearBuilt { get; }
        /// <summary>
        /// The warranty dates are nullable, so an engine without them holds null.
        /// </summary>
        long? WarrantyStartDate { get; }
        long? WarrantyEndDate { get; }
        long? ExtendedWarrantyEndDate { get; }
        string ExtendedWarrantyLevel { get; }
        string RegistrationDealerNumber { get; }
        string RegistrationCountry { get; }
        string MaintenanceItemsJSON { get; }
        void SetSoftwareId(string swId);
        void SetCalibrationId(string calId);
        /// <summary>
        /// isVerifiedSerial fills IsVerifiedSerialNumber and defaults to false.
        /// </summary>
        void SetSerialNumber(string serial, bool isVerifiedSerial = false);
        void SetRuntime(double time);
        void SetDataFromCloud(string userId, EngineViewModel data);
    }
}
