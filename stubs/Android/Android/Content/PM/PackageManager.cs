// Stand-in for Android.Content.PM (Mono.Android): the package manager and the manifest enums the
// app's code uses.
using System;
using System.Linq;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The intent that opens the app's launcher activity (the class marked MainLauncher), or
        /// null for another package or an app without one.
        /// </summary>
        public virtual Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Context.AppPackageName)
                return null;
            var activity = FindMainLauncher();
            if (activity == null)
                return null;
            var intent = new Intent(Android.App.Application.Context, activity).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            return intent.AddFlags(ActivityFlags.NewTask);
        }

        /// <summary>The activity class marked [Activity(MainLauncher = true)] among the loaded assemblies.</summary>
        public static Type FindMainLauncher()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(Android.App.Activity).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(Android.App.ActivityAttribute), false).Cast<Android.App.ActivityAttribute>().Any(a => a.MainLauncher));
        }
    }
}
