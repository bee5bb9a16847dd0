/*
 * Forwards shared-code log calls to Android's Log under the fixed tag VVMLog, one method per log
 * level, and is registered with the Forms dependency service.
 */
using System;
using Android.Util;
using VesselViewMobile.Droid.Device;
using VesselViewMobile.Shared.Device;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.SystemLog_Android))]

namespace VesselViewMobile.Droid.Device
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class SystemLog_Android : ISystemLog
    {
        private const string LOG_TAG = "VVMLog";

        public void Debug(string msg)
        {
            Log.Debug(LOG_TAG, msg);
        }

        public void Error(string msg)
        {
            Log.Error(LOG_TAG, msg);
        }

        public void Error(string msg, Exception ex)
        {
            // Only the exception's message is appended after an arrow; its type and stack trace
            // are not logged.
            Log.Error(LOG_TAG, msg + " --> " + ex.Message);
        }

        public void Info(string msg)
        {
            Log.Info(LOG_TAG, msg);
        }

        public void Warn(string msg)
        {
            Log.Warn(LOG_TAG, msg);
        }

        public void Wtf(string msg)
        {
            // Wtf reports a condition that should never happen, logged at assert level.
            Log.Wtf(LOG_TAG, msg);
        }

        public void Wtf(string msg, Exception ex)
        {
            Log.Wtf(LOG_TAG, msg + " --> " + ex.Message);
        }
    }
}
