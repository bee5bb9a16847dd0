namespace GenericDataAccess.Profile.Maintenance
{
    /// <summary>
    /// An item of the engine maintenance list, with its intervals (-1: not scheduled).
    /// </summary>
    public interface IMaintenanceItem : IDataObject
    {
        string ShortName { get; }
        string ShortNameLocalized { get; }
        int InspectInterval { get; }
        int ReplaceInterval { get; }
    }
}
