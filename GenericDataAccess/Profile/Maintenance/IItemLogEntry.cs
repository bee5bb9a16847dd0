using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;

namespace GenericDataAccess.Profile.Maintenance
{
    /// <summary>
    /// One maintenance item inspected or replaced in a logged job.
    /// </summary>
    public interface IItemLogEntry : IDataObject, IDatedSyncable
    {
        IMaintenanceItem Item { get; }
        bool Inspected { get; }
        bool Replaced { get; }
        void SetDataFromCloud(string userId, MaintenanceLogItemViewModel data);
    }
}
