/*
 * Xamarin.Essentials permission for reading images that picks the Android permission by OS level.
 * It uses READ_MEDIA_IMAGES on Android 13 (Tiramisu, API 33) and later, and READ_EXTERNAL_STORAGE
 * before that.
 */
using Android;
using System.Collections.Generic;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace VesselViewMobile.Droid.Media
{
    public class MediaPermission : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var result = new List<(string androidPermission, bool isRuntime)>();

                // Exactly one runtime permission is returned in either branch, because from API 33
                // image access comes through READ_MEDIA_IMAGES rather than storage access.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu)
                    result.Add((global::Android.Manifest.Permission.ReadMediaImages, true));
                else
                    result.Add((global::Android.Manifest.Permission.ReadExternalStorage, true));

                return result.ToArray();
            }
        }
    }
}
