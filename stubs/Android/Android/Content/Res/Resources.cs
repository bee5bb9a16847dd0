// Stand-in for Android.Content.Res (Mono.Android): the app's resources (display metrics and
// configuration) and its bundled assets.
using System;
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; private set; } = new DisplayMetrics();

        public Configuration Configuration { get; private set; } = new Configuration();

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            if (config != null)
                Configuration = config;
            if (metrics != null)
                DisplayMetrics = metrics;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1f;

        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;

        public void SetToDefaults()
        {
            FontScale = 1f;
            Locale = Java.Util.Locale.Default;
        }
    }

    /// <summary>
    /// The files packed into the app's assets/ folder: the folder "assets" beside the app, or
    /// VVM_ASSETS_DIR.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        public static string Folder
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("VVM_ASSETS_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(AppContext.BaseDirectory, "assets") : folder;
            }
        }

        /// <summary>Opens the asset; a missing one throws Java.IO.FileNotFoundException, as on Android.</summary>
        public Stream Open(string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var folder = Path.Combine(Folder, path);
            return Directory.Exists(folder) ? Array.ConvertAll(Directory.GetFileSystemEntries(folder), Path.GetFileName) : new string[0];
        }
    }
}
