namespace VesselViewMobile.Core.Bluetooth.Models
{
    /// <summary>
    /// The module connection as the status icon shows it.
    /// </summary>
    public enum BLEStatusIndicator
    {
        Disconnected,
        Connected
    }
}
