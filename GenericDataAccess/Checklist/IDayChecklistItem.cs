namespace GenericDataAccess.Checklist
{
    /// <summary>
    /// A master checklist item's tick on one day.
    /// </summary>
    public interface IDayChecklistItem : IDataObject, IDatedSyncable, IUntrackedSyncable
    {
        string Id { get; }
        bool Checked { get; }
        IDayChecklist Parent { get; }
        IMasterChecklistItem MasterItem { get; }
        void ToggleChecked();
    }
}
