namespace GenericDataAccess
{
    /// <summary>
    /// Seeds the store with the default checklists and the maintenance items.
    /// </summary>
    public interface IInitialData
    {
        void CreateInitialCheckListData(string userId);
        void CreateAISCheckList(string userId);
        void CreateInitialMaintenanceData();
    }
}
