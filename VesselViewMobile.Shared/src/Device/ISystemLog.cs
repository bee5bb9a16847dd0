namespace VesselViewMobile.Shared.Device
{
    /// <summary>
    /// The platform log that Core's SystemLog writes to.
    /// </summary>
    public interface ISystemLog
    {
        void Debug(string msg);
        void Error(string msg);
        void Info(string msg);
        void Warn(string msg);
        void Wtf(string msg);
    }
}
