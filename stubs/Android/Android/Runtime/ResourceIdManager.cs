// Stand-in for Android.Runtime.ResourceIdManager (Mono.Android): on Android it fixes up the
// resource ids of library projects at start-up; the app here has no library resources to fix.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
