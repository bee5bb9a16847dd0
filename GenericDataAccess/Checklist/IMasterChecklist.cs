using System.Collections.Generic;
using VesselViewMobile.Cloud.Models.V1.Models.Checklist;

namespace GenericDataAccess.Checklist
{
    /// <summary>
    /// A named checklist with its items; each day it is used gets a day checklist.
    /// </summary>
    public interface IMasterChecklist : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        string Name { get; }
        string NameLocalized { get; }
        IList<IDayChecklist> DayChecklists { get; }
        IList<IMasterChecklistItem> MasterListItems { get; }
        void SetDataFromCloud(string userId, ChecklistViewModel data);
    }
}
