/*
 * Reports Android display metrics and device identity through IDeviceInfo, checks whether Google
 * Play Services is usable, and declares the post-notification runtime permission for
 * Xamarin.Essentials. The Dependency attribute registers Device_Android so shared code can obtain
 * it through the Forms dependency service. Values are read from Application.Context and Build on
 * each access.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using VesselViewMobile.Droid.Device;
using VesselViewMobile.Shared.Device;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.Device_Android))]

namespace VesselViewMobile.Droid.Device
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Device_Android : IDeviceInfo
    {
        public double ScreenWidth
        {
            get { return Application.Context.Resources.DisplayMetrics.WidthPixels; }
        }

        public double ScreenHeight
        {
            get { return Application.Context.Resources.DisplayMetrics.HeightPixels; }
        }

        /// <summary>
        /// Same as ScreenWidth: the full display width in pixels.
        /// </summary>
        public double AppWidth
        {
            get { return Application.Context.Resources.DisplayMetrics.WidthPixels; }
        }

        public double AppHeight
        {
            get
            {
                // The cast applies to Density before multiplying, so at a density of 2.75 the
                // result is 2 × 24 = 48 pixels, and a 2400-pixel screen reports 2352.
                int actionBarHight = (int)Application.Context.Resources.DisplayMetrics.Density * 24;
                return Application.Context.Resources.DisplayMetrics.HeightPixels - actionBarHight;
            }
        }

        public double Scale
        {
            get { return Application.Context.Resources.DisplayMetrics.ScaledDensity; }
        }

        public string Brand => Build.Manufacturer;

        public string Model => Build.Model;

        public string Os => "Android";

        public string OsVersion => Build.VERSION.Release;

        public int OsVersionMajor => DeviceInfo.Version.Major;

        public string Provider => Build.Brand;

        public string Id => Build.Serial;

        public bool TestIfGooglePlayServicesIsInstalled()
        {
            int queryResult = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context);
            if (queryResult == Android.Gms.Common.ConnectionResult.Success)
            {
                Android.Util.Log.Info("VVMLog", "Google Play Services is installed on this device.");
                return true;
            }

            // Only errors the user can resolve are logged with their description; any non-success
            // result returns false.
            if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                string errorString = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(queryResult);
                Android.Util.Log.Error("VVMLog", "There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString);
            }
            return false;
        }
    }

    public class PostNotificationPermission : Permissions.BasePlatformPermission
    {
        /// <summary>
        /// Declares POST_NOTIFICATIONS as a runtime permission so Permissions.RequestAsync can
        /// prompt for it.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var result = new System.Collections.Generic.List<(string androidPermission, bool isRuntime)>();


                result.Add((Android.Manifest.Permission.PostNotifications, true));


                return result.ToArray();
            }
        }
    }
}
