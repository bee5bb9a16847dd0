// Stand-in for Android.Content.Context (Mono.Android): what the app's code calls of it. The system
// services are shared by every context of the process; activities and services started are recorded
// and printed, and the app's own activities and services run.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";

        /// <summary>The package id, as the app's manifest and FileProvider authority spell it.</summary>
        public const string AppPackageName = "com.fenvolix.VesselViewMobile";

        static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();
        static readonly List<Started> _started = new List<Started>();
        static Resources _resources;
        static AssetManager _assets;
        static PM.PackageManager _packageManager;

        /// <summary>One StartActivity or StartService call.</summary>
        public sealed class Started
        {
            public string Kind;
            public Intent Intent;
            public Context From;

            public override string ToString() => $"[{Kind}] {Intent}";
        }

        /// <summary>Every StartActivity/StartService call of the process, oldest first.</summary>
        public static IReadOnlyList<Started> StartedRecord
        {
            get { lock (_started) return _started.ToArray(); }
        }

        public virtual string PackageName => AppPackageName;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Resources Resources => _resources ??= new Resources();

        public virtual AssetManager Assets => _assets ??= new AssetManager();

        public virtual PM.PackageManager PackageManager => _packageManager ??= new PM.PackageManager();

        /// <summary>
        /// The system service of that name, one per process as Android gives it; null for a name
        /// it does not know.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    service = CreateSystemService(name);
                    if (service != null)
                        _services[name] = service;
                }
                return service;
            }
        }

        static Java.Lang.Object CreateSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return new Android.App.NotificationManager();
                case AudioService:
                    return new Android.Media.AudioManager();
                case VibratorService:
                    return new Android.OS.Vibrator();
                case BluetoothService:
                    return new Android.Bluetooth.BluetoothManager();
                case LocationService:
                    return new Android.Locations.LocationManager();
                default:
                    return null;
            }
        }

        /// <summary>The app's folder on external storage for files of that kind (created if missing).</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var folder = Path.Combine(Xamarin.Forms.Platform.Android.AppStorage.Folder, "external", "files");
            if (!string.IsNullOrEmpty(type))
                folder = Path.Combine(folder, type);
            Directory.CreateDirectory(folder);
            return new Java.IO.File(folder);
        }

        /// <summary>
        /// Records and prints the call; then, on the main thread as Android does after the caller
        /// returns, a HOME intent sends the app to the background and an intent naming one of the
        /// app's activities launches it (Activity.Launch).
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Record("startActivity", intent);
            if (intent.HasCategory(Intent.CategoryHome))
                Xamarin.Forms.Platform.Android.MainLooper.Post(Android.App.Activity.GoHome);
            else if (intent.ComponentType != null && typeof(Android.App.Activity).IsAssignableFrom(intent.ComponentType))
                Xamarin.Forms.Platform.Android.MainLooper.Post(() => Android.App.Activity.Launch(intent));
        }

        /// <summary>
        /// Records and prints the call; an intent naming an IntentService class runs that service's
        /// OnHandleIntent on a worker thread, as Android does.
        /// </summary>
        public virtual ComponentName StartService(Intent service)
        {
            Record("startService", service);
            if (service.ComponentType != null && typeof(Android.App.Service).IsAssignableFrom(service.ComponentType))
            {
                var instance = (Android.App.Service)Activator.CreateInstance(service.ComponentType);
                instance.Start(service);
                return new ComponentName(PackageName, service.ComponentType.FullName);
            }
            return null;
        }

        protected void Record(string kind, Intent intent)
        {
            var started = new Started { Kind = kind, Intent = intent, From = this };
            lock (_started)
                _started.Add(started);
            Console.WriteLine(started);
        }
    }

    /// <summary>The package and class name of a component.</summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        public override string ToString() => PackageName + "/" + ClassName;
    }
}
