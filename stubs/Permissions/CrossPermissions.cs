// Stand-in for Plugin.Permissions' CrossPermissions and PermissionsImplementation: a granted/denied state per permission, as the phone keeps it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    /// <summary>
    /// A permission is denied until it is requested; the prompt is then accepted, unless its name is
    /// listed in VVM_PERMISSIONS_DENIED (comma separated, e.g. "Camera,Storage"), which stands for a
    /// user who refuses it. Unknown is no permission at all and is never asked for.
    /// </summary>
    public class PermissionsImplementation
    {
        readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// The activity hands on the user's answer to a permission prompt. Requests here are
        /// answered when made, so none is left waiting for it.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var refused = (Environment.GetEnvironmentVariable("VVM_PERMISSIONS_DENIED") ?? string.Empty)
                .Split(',').Select(name => name.Trim());
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (permission != Permission.Unknown && !refused.Contains(permission.ToString(), StringComparer.OrdinalIgnoreCase))
                {
                    lock (_granted)
                        _granted.Add(permission);
                }
                results[permission] = Status(permission);
            }
            return Task.FromResult(results);
        }

        /// <summary>
        /// The app's settings screen, where the user could change the answers; shown as a line of text.
        /// </summary>
        public bool OpenAppSettings()
        {
            Console.WriteLine("[open] app settings");
            return true;
        }

        PermissionStatus Status(Permission permission)
        {
            if (permission == Permission.Unknown)
                return PermissionStatus.Unknown;
            lock (_granted)
                return _granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }
    }
}
