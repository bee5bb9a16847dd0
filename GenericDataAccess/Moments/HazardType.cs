namespace GenericDataAccess.Moments
{
    /// <summary>
    /// The buoy icon of a hazard moment; the cloud sends it as its number.
    /// </summary>
    public enum HazardType
    {
        Miscellaneous
    }
}
