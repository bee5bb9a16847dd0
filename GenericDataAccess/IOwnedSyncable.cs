namespace GenericDataAccess
{
    /// <summary>
    /// A synced record that belongs to one user; an empty UserId means it is shared by all.
    /// </summary>
    public interface IOwnedSyncable
    {
        string UserId { get; }
    }
}
