namespace GenericDataAccess
{
    /// <summary>
    /// A synced record that carries its own sync state: a delete only marks it, so the delete can
    /// reach the cloud, and IsSynced says whether the cloud has its last change.
    /// </summary>
    public interface IUntrackedSyncable
    {
        bool IsDeleted { get; }
        bool IsSynced { get; }
        void SetIsDeleted(bool value);
        void SetIsSynced(bool value);
    }
}
