namespace GenericDataAccess
{
    /// <summary>
    /// A record of the local store.
    /// </summary>
    public interface IDataObject
    {
        void Save();
        void Remove();
    }
}
