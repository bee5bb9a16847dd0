namespace GenericDataAccess.Profile
{
    /// <summary>
    /// A record owned by a boat profile that also keeps the profile's id in the cloud.
    /// </summary>
    public interface IBoatProfileCloud
    {
        string CloudBoatProfileId { get; }
        void SetCloudBoatProfileId(string value);
    }
}
