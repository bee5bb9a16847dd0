using System;
using System.Collections.Generic;
using System.Linq;
using RealmDAL.Models;
using RealmDAL.Models.Checklist;
using RealmDAL.Models.ConnectedModules;
using RealmDAL.Models.Dealer;
using RealmDAL.Models.Faults;
using RealmDAL.Models.Moments;
using RealmDAL.Models.Performance;
using RealmDAL.Models.Profile;
using RealmDAL.Models.Profile.Maintenance;
using Realms;

namespace RealmDAL
{
    public partial class RealmFactory
    {
        private const ulong CurrentSchemaVersion = 22;

        /// <summary>
        /// The store files and the record types each one holds. A record type that is not listed
        /// gets a file of its own, named after it.
        /// </summary>
        private static readonly Dictionary<string, Type[]> StoreFiles = new Dictionary<string, Type[]>
        {
            { "properties.realm", new[] { typeof(RealmProperty) } },
            { "checklists.realm", new[] { typeof(RealmMasterChecklist), typeof(RealmMasterChecklistItem) } },
            { "daychecklists.realm", new[] { typeof(RealmDayChecklist), typeof(RealmDayChecklistItem) } },
            { "moments.realm", new[] { typeof(RealmFishMoment), typeof(RealmGeoMoment), typeof(RealmHazardMoment), typeof(RealmPhotoMoment), typeof(RealmSpeedMoment), typeof(RealmFuelMoment) } },
            { "profiles.realm", new[] { typeof(RealmBoatProfile), typeof(RealmEngineInfo) } },
            { "moduledata.realm", new[] { typeof(RealmModuleData) } },
            { "maintenance.realm", new[] { typeof(RealmMaintenanceLogEntry), typeof(RealmItemLogEntry), typeof(RealmMaintenanceItem) } },
            { "devices.realm", new[] { typeof(RealmDeviceInfo) } },
            { "performance.realm", new[] { typeof(RealmPerformanceRun) } },
            { "dealers.realm", new[] { typeof(RealmPreferredDealer) } },
            { "faults.realm", new[] { typeof(RealmFault) } }
        };

        /// <summary>
        /// The store in use: the newest encrypted file ("NEW_" + name).
        /// </summary>
        public static RealmConfiguration GetConfiguration(Type type)
        {
            return CreateConfiguration(ENCRYPTED2, type, NewEncryptionKey);
        }

        /// <summary>
        /// The older encrypted file ("ENCRYPTED_" + name), read only to copy it to the newest one.
        /// </summary>
        public static RealmConfiguration GetOldEncryptedConfiguration(Type type)
        {
            return CreateConfiguration(ENCRYPTED, type, EncryptionKey);
        }

        /// <summary>
        /// The oldest, plain file (the bare name), read only to copy it to the newest one.
        /// </summary>
        public static RealmConfiguration GetOldConfiguration(Type type)
        {
            return CreateConfiguration("", type, null);
        }

        private static RealmConfiguration CreateConfiguration(string prefix, Type type, byte[] encryptionKey)
        {
            var store = StoreFiles.FirstOrDefault(s => s.Value.Contains(type));
            var fileName = store.Key ?? type.Name + ".realm";
            return new RealmConfiguration(prefix + fileName)
            {
                SchemaVersion = CurrentSchemaVersion,
                EncryptionKey = encryptionKey,
                ObjectClasses = store.Value ?? new[] { type }
            };
        }

        /// <summary>
        /// The key of the older encrypted files: the app's fixed key.
        /// </summary>
        private static byte[] GetEncryptionKey()
        {
            return NewEncryptionKey;
        }
    }
}
