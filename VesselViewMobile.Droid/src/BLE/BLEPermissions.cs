/*
 * Checks and requests Android Bluetooth permissions through Xamarin.Essentials, and is registered
 * as the Xamarin.Forms dependency behind IBLEPermissions. BLEPermission supplies the runtime
 * permission list that both Permissions.CheckStatusAsync and Permissions.RequestAsync act on: scan
 * and connect from Android 12 onward, and nothing on earlier versions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VesselViewMobile.Core.Bluetooth;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.BLE.BLEPermissions))]

namespace VesselViewMobile.Droid.BLE
{
    public class BLEPermissions : IBLEPermissions
    {
        public BLEPermissions() { }

        public async Task<bool> HasBluetoothPermission()
        {
            var status = await Permissions.CheckStatusAsync<BLEPermission>();
            // Any status other than Granted, such as Denied, Restricted or Unknown, is reported as
            // false.
            if (status == PermissionStatus.Granted)
                return true;
            return false;
        }

        public async Task<PermissionStatus> RequestBluetoothPermission()
        {
            // Returns the raw status rather than a bool, so callers can tell a denial apart from
            // other outcomes.
            return await Permissions.RequestAsync<BLEPermission>();
        }
    }

    public class BLEPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var res = new List<(string androidPermission, bool isRuntime)>();

                // These permissions exist from Android 12; earlier versions grant Bluetooth at install.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                {
                    res.Add(
                        (Android.Manifest.Permission.BluetoothScan, true)
                    );

                    res.Add(
                        (Android.Manifest.Permission.BluetoothConnect, true)
                    );
                }

                // Below Android 12 the array is empty, so no runtime permission has to be granted.
                return res.ToArray();
            }
        }
    }
}
