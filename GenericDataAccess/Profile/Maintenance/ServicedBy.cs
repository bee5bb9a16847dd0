namespace GenericDataAccess.Profile.Maintenance
{
    /// <summary>
    /// Who did a maintenance job; stored and sent to the cloud as its number.
    /// </summary>
    public enum ServicedBy
    {
    }
}
