// Stand-in for TK.CustomMap's Android start-up (TK.CustomMap.Droid).
using Android.App;
using Android.OS;

namespace TK.CustomMap.Droid
{
    public static class TKGoogleMaps
    {
        public static Activity Activity { get; private set; }

        /// <summary>
        /// Keeps the activity the map renderer would draw in; drawing the map is not rebuilt.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}
