namespace VesselViewMobile.Core.Cloud
{
    /// <summary>
    /// Sender type of the sync error messages, so listeners subscribe once for every service that
    /// reports them.
    /// </summary>
    public interface ISyncErrorSender
    {
    }
}
