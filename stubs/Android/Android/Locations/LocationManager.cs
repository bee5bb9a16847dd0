// Stand-in for Android.Locations.LocationManager (Mono.Android): named by the app, nothing called.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
    }
}
