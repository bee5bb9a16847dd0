// Stand-in for Microsoft.AppCenter's AppCenter, AppCenterLog and LogLevel: start-up, the install id and the SDK log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Info
    }

    public static class AppCenter
    {
        const string InstallIdFile = "AppCenterInstallId";

        static readonly object _gate = new object();

        public static bool Configured { get; private set; }

        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// The phone's app-files folder: VVM_DATA_DIR, else LocalApplicationData/VesselViewMobile.
        /// </summary>
        internal static string DataFolder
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

        /// <summary>
        /// Only the first call starts anything; Crashes then handles the crash the last session left.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_gate)
            {
                if (Configured)
                    return;
                Configured = true;
            }
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.Start();
        }

        /// <summary>
        /// One id per install, made on first use and kept in the app's files.
        /// </summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            lock (_gate)
            {
                var path = Path.Combine(DataFolder, InstallIdFile);
                if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var id))
                    return Task.FromResult<Guid?>(id);
                id = Guid.NewGuid();
                File.WriteAllText(path, id.ToString());
                return Task.FromResult<Guid?>(id);
            }
        }
    }

    /// <summary>
    /// The SDK's log; every entry is kept so tests can read it.
    /// </summary>
    public static class AppCenterLog
    {
        static readonly List<(LogLevel Level, string Tag, string Message)> _entries = new List<(LogLevel, string, string)>();

        public static IReadOnlyList<(LogLevel Level, string Tag, string Message)> Entries
        {
            get { lock (_entries) return _entries.ToArray(); }
        }

        public static void Info(string tag, string message)
        {
            lock (_entries)
                _entries.Add((LogLevel.Info, tag, message));
        }
    }
}
