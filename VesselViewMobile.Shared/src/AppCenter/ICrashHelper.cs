namespace VesselViewMobile.Shared.AppCenter
{
    /// <summary>
    /// Gives the app's own log lines, attached as text to crash reports.
    /// </summary>
    public interface ICrashHelper
    {
        string GetSystemLog();
    }
}
