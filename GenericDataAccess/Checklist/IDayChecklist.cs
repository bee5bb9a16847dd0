using System;
using System.Collections.Generic;
using VesselViewMobile.Cloud.Models.V1.Models.DayChecklist;

namespace GenericDataAccess.Checklist
{
    /// <summary>
    /// A master checklist as used on one day, with the items ticked that day.
    /// </summary>
    public interface IDayChecklist : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        DateTimeOffset Date { get; }
        IMasterChecklist Parent { get; }
        IList<IDayChecklistItem> GetItems();
        void SetDataFromCloud(string userId, DayChecklistViewModel data);
    }
}
