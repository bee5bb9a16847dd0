namespace VesselViewMobile.Shared.Device
{
    /// <summary>
    /// Marks a page that reacts to the module being disconnected.
    /// </summary>
    public interface IBLEDisconnect
    {
    }
}
