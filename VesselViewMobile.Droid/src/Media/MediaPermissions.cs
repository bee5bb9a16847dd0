/*
 * Checks and requests image access through MediaPermission, so the Android permission involved
 * follows that class's OS-level rule.
 */
using System;
using System.Threading.Tasks;
using VesselViewMobile.Core.Media;
using Xamarin.Essentials;

namespace VesselViewMobile.Droid.Media
{
    public class MediaPermissions : IMediaPermissions
    {
        public MediaPermissions()
        {
        }

        public async Task<bool> HasMediaImagePermission()
        {
            // Only Granted counts; Denied, Unknown or any other status returns false.
            if (await Permissions.CheckStatusAsync<MediaPermission>() == PermissionStatus.Granted)
                return true;

            return false;
        }

        public async Task<PermissionStatus> RequestMediaImagePermission()
        {
            return await Permissions.RequestAsync<MediaPermission>();
        }
    }
}
