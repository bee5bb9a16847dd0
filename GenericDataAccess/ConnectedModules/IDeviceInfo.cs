namespace GenericDataAccess.ConnectedModules
{
    /// <summary>
    /// A wireless module seen or connected, with its distance estimated from the signal strength.
    /// </summary>
    public interface IDeviceInfo : IDataObject
    {
        string Name { get; }
        string Address { get; }
        double Distance { get; }
        string ProfileBoatName { get; set; }
    }
}
