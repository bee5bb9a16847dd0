// Stand-in for Xamarin.Essentials' Permissions and PermissionStatus: the phone's permission prompts, answered as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    /// <summary>
    /// The Android permissions granted so far. A runtime permission is denied until it is requested;
    /// the prompt is then accepted, unless the permission is listed in VVM_PERMISSIONS_DENIED
    /// (comma separated, e.g. "android.permission.BLUETOOTH_SCAN"), which stands for a user who
    /// refuses it. Permissions that are not runtime ones are granted at install.
    /// </summary>
    public static class Permissions
    {
        static readonly HashSet<string> _granted = new HashSet<string>();

        /// <summary>
        /// Completed at once, so a caller that blocks on the result on the main thread does not hang.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePlatformPermission, new()
        {
            return Task.FromResult(Status(new TPermission()));
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePlatformPermission, new()
        {
            var permission = new TPermission();
            var refused = (Environment.GetEnvironmentVariable("VVM_PERMISSIONS_DENIED") ?? string.Empty)
                .Split(',').Select(name => name.Trim());
            lock (_granted)
            {
                foreach (var (androidPermission, isRuntime) in permission.RequiredPermissions)
                {
                    if (isRuntime && !refused.Contains(androidPermission))
                        _granted.Add(androidPermission);
                }
            }
            return Task.FromResult(Status(permission));
        }

        static PermissionStatus Status(BasePlatformPermission permission)
        {
            lock (_granted)
            {
                return permission.RequiredPermissions.All(p => !p.isRuntime || _granted.Contains(p.androidPermission))
                    ? PermissionStatus.Granted
                    : PermissionStatus.Denied;
            }
        }

        public class BasePlatformPermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];
        }
    }
}
