/*
 * Debounces taps with a per-object lock flag and one static timestamp shared by all callers; call
 * AcquireTapLock before handling a tap and ReleaseTapLock afterwards.
 */
using System;
namespace VesselViewMobile.UI.Controls.Common
{
    public static class TapLockExtensions
    {
        public static bool AcquireTapLock(this ITapLock obj)
        {
            try
            {
                var tapLockVars = obj.TapLockVars;
                if (!tapLockVars.Locked)
                {
                    if (tapLockVars.Locked = true)
                    {
                        obj.TapLockVars = tapLockVars;
                        return true;
                    }
                }

                // A lock that is already held still gives true if the previous call, from any
                // object, came more than five seconds earlier.
                return (_lastTappedTime.AddSeconds(5) < DateTime.Now) ? true : false;
            }
            finally
            {
                // This runs on every call, so steady repeated taps keep the window from opening.
                _lastTappedTime = DateTime.Now;
            }
        }

        private static DateTime _lastTappedTime = DateTime.Now;

        public static void ReleaseTapLock(this ITapLock obj)
        {
            var tapLockVars = obj.TapLockVars;
            tapLockVars.Locked = false;
            obj.TapLockVars = tapLockVars;
        }

    }
}
