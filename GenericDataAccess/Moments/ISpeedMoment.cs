namespace GenericDataAccess.Moments
{
    /// <summary>
    /// The top speed of a run, kept as text in miles per hour with the RPM at that speed.
    /// </summary>
    public interface ISpeedMoment : IMoment
    {
        string PeakSpeed { get; }
        string RPMAtPeakSpeed { get; }
        string GetFormattedSpeed(string speedUnit);
        string GetShareText(string speedUnit);
    }
}
