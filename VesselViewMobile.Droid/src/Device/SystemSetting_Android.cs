/*
 * Opens Android system settings screens for Bluetooth, wireless and location from shared code and
 * answers time-format questions, registered through the Forms dependency service. Each navigation
 * method starts an activity for a fixed settings action on Forms.Context.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Xamarin.Essentials;
using Android.Text.Format;
using LocationManager = Android.Locations.LocationManager;
using Xamarin.Forms;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.Droid.Device;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.SystemSetting_Android))]

namespace VesselViewMobile.Droid.Device
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class SystemSetting_Android : ISystemSetting
    {
        public void NavToBlueToothSettings()
        {
            Intent intent = new Intent("android.settings.BLUETOOTH_SETTINGS");
            Forms.Context.StartActivity(intent);
        }


        public void NavToDataSettings()
        {
            Intent intent = new Intent("android.settings.WIRELESS_SETTINGS");
            Forms.Context.StartActivity(intent);
        }


        public void NavToLocationSettings()
        {
            Intent intent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
            Forms.Context.StartActivity(intent);
        }

        public Xamarin.Essentials.PermissionStatus CheckLocationAlwaysPermission()
        {
            // Returns Granted without querying the system.
            return PermissionStatus.Granted;
        }

        public bool CheckIs24TimeFormat()
        {
            // Follows the user's 12/24-hour system setting.
            return DateFormat.Is24HourFormat(Android.App.Application.Context);
        }

        public string GetDeviceTime_Format(string format)
        {
            string timeFormat = string.Empty;
            // Only "g" and "f" are recognized, mapped to formats stored on
            // MainNavigationPageViewModel; any other value, including null, returns an empty
            // string.
            if (format == "g")
            {
                timeFormat = MainNavigationPageViewModel.deviceG_Format;
            }
            else if (format == "f")
            {
                timeFormat = MainNavigationPageViewModel.deviceF_Format;
            }
            return timeFormat;
        }

    }
}
