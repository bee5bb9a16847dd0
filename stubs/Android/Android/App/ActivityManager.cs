// Stand-in for Android.App.ActivityManager (Mono.Android): how important the app's process is
// (foreground while one of its activities is resumed).
namespace Android.App
{
    public enum Importance
    {
        Foreground = 100,
        ForegroundService = 125,
        Visible = 200,
        Perceptible = 230,
        Service = 300,
        Cached = 400,
        Gone = 1000,
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }

            public int Pid { get; set; }

            public string ProcessName { get; set; }
        }

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Pid = Android.OS.Process.MyPid();
            outState.ProcessName = Android.Content.Context.AppPackageName;
            // Only Foreground or Cached, by whether an activity is resumed; Android also reports
            // Visible, Service and other levels.
            outState.Importance = Activity.AnyResumed ? Importance.Foreground : Importance.Cached;
        }
    }
}
