namespace GenericDataAccess
{
    /// <summary>
    /// A synced record stamped with the UTC ticks of its last change.
    /// </summary>
    public interface IDatedSyncable
    {
        long LastModifiedDate { get; }
    }
}
