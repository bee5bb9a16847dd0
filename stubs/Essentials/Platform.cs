// Stand-in for Xamarin.Essentials' Platform, DeviceInfo and DisplayOrientation.
using System;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Portrait,
        Landscape
    }

    public static class Platform
    {
        static Context _activity;

        /// <summary>
        /// Keeps the activity, as the platform does for calls that need it.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            _activity = activity;
        }

        /// <summary>
        /// The activity hands on the user's answer to a permission prompt. The stand-in's requests
        /// are answered when made, so none is left waiting for it.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// The Android version of the phone the stand-ins make of this machine.
        /// </summary>
        public static Version Version { get; } = new Version(13, 0);
    }
}
