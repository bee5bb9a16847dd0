using System;
using System.Collections.Generic;
using VesselViewMobile.Cloud.Models.V1.Models.Maintenance;

namespace GenericDataAccess.Profile.Maintenance
{
    /// <summary>
    /// A maintenance job logged for one engine of a profile, with the items it covered.
    /// </summary>
    public interface IMaintenanceLogEntry : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable, IBoatProfileCloud
    {
        string Id { get; }
        string ProfileId { get; }
        int EngineId { get; }
        DateTimeOffset DateOfService { get; }
        int HoursAtService { get; }
        string Notes { get; }
        ServicedBy ServicedBy { get; set; }
        string DealerName { get; set; }
        IList<IItemLogEntry> LoggedItems { get; }
        void SetDataFromCloud(string userId, MaintenanceLogEntryViewModel data);
    }
}
