// Stand-in for Xamarin.Forms.Platform.Android's Forms class: Init does for the shared code what the
// Android platform does, with this machine in the phone's place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Bundle = Android.OS.Bundle;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly List<string> _flags = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>Flags set again when OnCreate runs again (a new activity) are ignored, as Xamarin.Forms does.</summary>
        public static void SetFlags(params string[] flags)
        {
            if (IsInitialized && flags.All(_flags.Contains))
                return;
            if (IsInitialized)
                throw new InvalidOperationException($"{nameof(SetFlags)} must be called before {nameof(Init)}");
            _flags.AddRange(flags);
        }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.SetFlags(_flags.ToArray());
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // Always a phone here, whereas Xamarin.Forms on Android picks tablet or phone from the
            // real screen's size.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ResourcesProvider>();
            DependencyService.Register<Deserializer>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The folder Android gives the app for its files; VVM_DATA_DIR sets it on this machine.
    /// </summary>
    public static class AppStorage
    {
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("VVM_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VesselViewMobile");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    /// <summary>
    /// The UI thread: one thread that runs what is posted to it in order, with a synchronization
    /// context so that awaits started on it come back to it.
    /// </summary>
    public static class MainLooper
    {
        static readonly BlockingQueue _queue = new BlockingQueue();
        static readonly Thread _thread;

        static MainLooper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == _thread;

        static int _animations;

        /// <summary>
        /// Whether views are moving: a Xamarin.Forms animation runs (the ticker is on) or a timer
        /// ticks at frame rate, as hand-made animations do.
        /// </summary>
        public static bool IsAnimating => Volatile.Read(ref _animations) > 0;

        internal static void Animating(bool start) => Interlocked.Add(ref _animations, start ? 1 : -1);

        public static void Post(Action action) => _queue.Add(action);

        public static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            while (true)
            {
                var action = _queue.Take();
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine($"Unhandled on the main thread: {e}"); }
            }
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        class BlockingQueue
        {
            readonly Queue<Action> _items = new Queue<Action>();

            public void Add(Action action)
            {
                lock (_items) { _items.Enqueue(action); Monitor.Pulse(_items); }
            }

            public Action Take()
            {
                lock (_items)
                {
                    while (_items.Count == 0)
                        Monitor.Wait(_items);
                    return _items.Dequeue();
                }
            }
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

        public bool IsInvokeRequired => !MainLooper.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light in this stub, whereas Xamarin.Forms on Android reports whether the phone is
        /// in dark or light mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        /// <summary>
        /// Android loads the whole package, so every assembly of the app's folder is returned.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            var names = new HashSet<string>(loaded.Select(a => a.GetName().Name));
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (names.Contains(Path.GetFileNameWithoutExtension(file)))
                    continue;
                try { loaded.Add(Assembly.Load(AssemblyName.GetAssemblyName(file))); }
                catch (Exception) { /* not a managed assembly */ }
            }
            return loaded.ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppIsolatedStorage();

        /// <summary>
        /// Only prints the address here, whereas Xamarin.Forms on Android starts an activity that
        /// opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var frames = interval <= TimeSpan.FromSeconds(1.0 / 30);
            if (frames)
                MainLooper.Animating(true);
            timer = new Timer(_ => MainLooper.Post(() =>
            {
                var again = false;
                try { again = callback(); }
                finally
                {
                    if (!again)
                        timer.Dispose();
                    else
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    if (!again && frames)
                        MainLooper.Animating(false);
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Text is measured as a phone would roughly draw it: a fixed width a character, one line.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? string.Empty;
            // Width is 8 units per character plus 16, capped by the constraint, and height is a
            // fixed 40. "Hello" gives 5 * 8 + 16 = 56 wide. Every other view gets 16 by 40,
            // whereas Xamarin.Forms measures the element's native view.
            var size = new Size(Math.Min(widthConstraint, text.Length * 8 + 16), 40);
            return new SizeRequest(size, size);
        }
    }

    class AndroidTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            MainLooper.Animating(true);
            _timer = new Timer(_ => MainLooper.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            if (_timer != null)
                MainLooper.Animating(false);
            _timer?.Dispose();
            _timer = null;
        }
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed values in this stub, whereas Xamarin.Forms on Android reads them from the phone's
        /// display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The app's isolated storage, a folder inside the app's files.
    /// </summary>
    class AppIsolatedStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(AppStorage.Folder, "isolated", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>
    /// The platform's system styles, for the Device.Styles keys.
    /// </summary>
    class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
            return dictionary;
        }

        static Style LabelStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            return style;
        }
    }

    /// <summary>
    /// Application.Properties, kept in a file of the app's folder as Android keeps them.
    /// </summary>
    class Deserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        static string StorePath => Path.Combine(AppStorage.Folder, PropertyStoreFile);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            if (File.Exists(StorePath))
            {
                using (var stream = File.OpenRead(StorePath))
                {
                    if (stream.Length > 0)
                        properties = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var temporary = StorePath + ".tmp";
            using (var stream = File.Create(temporary))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            File.Move(temporary, StorePath, true);
            return Task.CompletedTask;
        }
    }
}
