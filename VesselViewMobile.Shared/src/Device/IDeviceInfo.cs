namespace VesselViewMobile.Shared.Device
{
    /// <summary>
    /// The phone itself: its screen, make, operating system and id. Not the connected module's
    /// record, which is GenericDataAccess.ConnectedModules.IDeviceInfo.
    /// </summary>
    public interface IDeviceInfo
    {
        double ScreenWidth { get; }
        double ScreenHeight { get; }
        double AppWidth { get; }
        double AppHeight { get; }
        double Scale { get; }

        string Brand { get; }
        string Model { get; }
        string Os { get; }
        string OsVersion { get; }
        string Provider { get; }
        string Id { get; }

        bool TestIfGooglePlayServicesIsInstalled();
    }
}
