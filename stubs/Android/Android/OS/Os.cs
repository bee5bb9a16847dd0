// Stand-in for Android.OS (Mono.Android): the device build, the process, storage folders and the
// vibrator and the UI thread's looper of the phone this machine plays (Android 13, API 33).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static string Manufacturer => "Generic";
        public static string Model => "Desktop Phone";
        public static string Brand => "generic";
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    /// <summary>A thread's message loop; only the UI thread (the host's main looper) has one.</summary>
    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => Xamarin.Forms.Platform.Android.MainLooper.IsMainThread ? MainLooper : null;
    }

    public static class Process
    {
        static readonly List<int> _killed = new List<int>();

        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// Ends the app's process: what is set here (the launcher) does it; with nothing set (tests)
        /// the kill is only recorded and the host process keeps running.
        /// </summary>
        public static Action<int> Killer { get; set; }

        public static void KillProcess(int pid)
        {
            lock (_killed)
                _killed.Add(pid);
            Console.WriteLine($"[killProcess {pid}]{(Killer == null ? " (recorded, not done)" : string.Empty)}");
            Killer?.Invoke(pid);
        }

        public static IReadOnlyList<int> KillRequests
        {
            get { lock (_killed) return _killed.ToArray(); }
        }
    }

    /// <summary>The shared storage folders, under the app's folder on this machine ("sdcard").</summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var folder = Path.Combine(Xamarin.Forms.Platform.Android.AppStorage.Folder, "sdcard");
                Directory.CreateDirectory(folder);
                return new Java.IO.File(folder);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    /// <summary>The vibrator service: vibrations are recorded and printed.</summary>
    public class Vibrator : Java.Lang.Object
    {
        readonly List<long> _vibrations = new List<long>();

        public bool HasVibrator => true;

        public void Vibrate(long milliseconds)
        {
            lock (_vibrations)
                _vibrations.Add(milliseconds);
            Console.WriteLine($"[vibrate {milliseconds} ms]");
        }

        public IReadOnlyList<long> Vibrations
        {
            get { lock (_vibrations) return _vibrations.ToArray(); }
        }
    }
}
