namespace GenericDataAccess
{
    /// <summary>
    /// The store of one record type.
    /// </summary>
    public interface IRealmRepository<T>
    {
    }
}
