namespace VesselViewMobile.Shared.Device
{
    /// <summary>
    /// The platform feedback service; the shared code only looks it up.
    /// </summary>
    public interface IFeedback
    {
    }
}
