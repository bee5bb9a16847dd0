// Stand-in for the Realm object database's RealmConfiguration.
using System;
using System.IO;

namespace Realms
{
    public class RealmConfiguration
    {
        private byte[] _encryptionKey;

        /// <summary>
        /// A relative path (or none, for "default.realm") is placed in the app-files folder: the
        /// VVM_DATA_DIR environment variable, else LocalApplicationData/VesselViewMobile.
        /// </summary>
        public RealmConfiguration(string optionalPath = null)
        {
            var path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
            if (path.EndsWith("/") || path.EndsWith("\\"))
                path = Path.Combine(path, "default.realm");
            DatabasePath = Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(DefaultDirectory, path));
        }

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        public MigrationCallbackDelegate MigrationCallback { get; set; }

        /// <summary>64 bytes, or null for none. A file opened with another key than the one it was written with fails to open.</summary>
        public byte[] EncryptionKey
        {
            get { return _encryptionKey; }
            set
            {
                if (value != null && value.Length != 64)
                    throw new FormatException("EncryptionKey must be 64 bytes");
                _encryptionKey = value;
            }
        }

        /// <summary>When set, only these classes may be used in the realm.</summary>
        public Type[] ObjectClasses { get; set; }

        internal static string DefaultDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("VVM_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VesselViewMobile");
                return dir;
            }
        }
    }
}
