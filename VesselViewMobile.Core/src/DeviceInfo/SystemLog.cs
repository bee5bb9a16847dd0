/*
 * Lazily created singleton that forwards log calls to the platform ISystemLog from
 * DependencyService. Because every call uses the null-conditional operator, logging does nothing
 * if no implementation was resolved. The logger is stored in a static field, so it is shared by
 * all callers.
 */
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;

namespace VesselViewMobile.Core.DeviceInfo
{
    public class SystemLog 
    {
        private static ISystemLog _sLog;
        private static SystemLog _instance;

        private SystemLog( ISystemLog sLog)
        {
            _sLog = sLog;
        }

        public static SystemLog Instance
        {
            get
            {
                // The first access creates the instance and resolves the logger; later accesses
                // reuse it. The check is not locked.
                if(_instance == null)
                {
                    _instance = new SystemLog(DependencyService.Get<ISystemLog>());
                }
                return _instance;
            }
        }

        public void Debug(string msg)
        {
            _sLog?.Debug(msg);
        }

        public void Error(string msg)
        {
             _sLog?.Error(msg);
        }

        public void Info(string msg)
        {
            _sLog?.Info(msg);
        }

        public void Warn(string msg)
        {
            _sLog?.Warn(msg);
        }

        public void Wtf(string msg)
        {
            _sLog?.Wtf(msg);
        }
    }
}
