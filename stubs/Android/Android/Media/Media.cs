// Stand-in for Android.Media (Mono.Android: AudioManager, MediaScannerConnection): the ringer mode
// and the media scanner.
using System;

namespace Android.Media
{
    public enum RingerMode
    {
        Silent = 0,
        Vibrate = 1,
        Normal = 2,
    }

    /// <summary>The audio service; the ringer is Normal unless VVM_RINGER_MODE names another mode.</summary>
    public class AudioManager : Java.Lang.Object
    {
        public AudioManager()
        {
            if (Enum.TryParse(System.Environment.GetEnvironmentVariable("VVM_RINGER_MODE"), true, out RingerMode mode))
                RingerMode = mode;
        }

        public RingerMode RingerMode { get; set; } = RingerMode.Normal;
    }

    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>Adds the files to the media store: here, prints them.</summary>
        public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                Console.WriteLine($"[media scan] {path}");
                callback?.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            }
        }
    }
}
