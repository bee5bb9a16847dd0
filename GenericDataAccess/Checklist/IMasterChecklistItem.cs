using VesselViewMobile.Cloud.Models.V1.Models.Checklist;

namespace GenericDataAccess.Checklist
{
    /// <summary>
    /// One line of a master checklist, in Priority order.
    /// </summary>
    public interface IMasterChecklistItem : IDataObject, IOwnedSyncable, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        string Name { get; }
        int Priority { get; }
        void MoveUpPriority();
        void SetDataFromCloud(string userId, ChecklistItemViewModel data);
    }
}
