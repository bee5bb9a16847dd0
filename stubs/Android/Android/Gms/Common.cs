// Stand-in for Google Play services' Android.Gms.Common (Xamarin.GooglePlayServices.Basement): the
// phone this machine plays has Play services installed and up to date.
namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
        public const int ServiceUpdating = 18;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always Success here, whatever the context; the real GoogleApiAvailability checks whether
        /// Play services is installed, enabled and new enough on the device, and can return the
        /// other codes.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

        /// <summary>The errors the user can fix (install, update, enable Play services).</summary>
        public bool IsUserResolvableError(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.ServiceMissing:
                case ConnectionResult.ServiceVersionUpdateRequired:
                case ConnectionResult.ServiceDisabled:
                case ConnectionResult.ServiceInvalid:
                case ConnectionResult.ServiceUpdating:
                    return true;
                default:
                    return false;
            }
        }

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success: return "SUCCESS";
                case ConnectionResult.ServiceMissing: return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired: return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled: return "SERVICE_DISABLED";
                case ConnectionResult.ServiceInvalid: return "SERVICE_INVALID";
                case ConnectionResult.ServiceUpdating: return "SERVICE_UPDATING";
                default: return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}
