/*
 * Stores string key/value settings in Realm behind a static in-memory cache. A read checks the
 * cache first and, on a miss, looks the key up in Realm and caches what it finds. The write
 * methods store the value in Realm first and then put it in the cache. Removal drops the cache
 * entry before it deletes the stored record. Each call opens its own Realm instance and disposes
 * it when the call ends.
 */
using System.Collections.Generic;
using Realms;

namespace RealmDAL.Models
{
    [Realms.Explicit]
    [Preserve(AllMembers = true)]
    public class RealmProperty : RealmObject
    {
        // The primary key for the Properties record.
        // Example usage:
        //   Key="SelectedUnit", Value="FahrenheitPSIGallons"
        //   Key="SeaState", Value="1"
        //   Key="VesselId", Value="7f5b937f-2dc5-48bb-a7e2-506acc7c12ec"
        [PrimaryKey, Preserve]
        public string Key { get; set; }

        // Values are all saved as strings.  Use the GenericHelper class to convert types.
        // Trying to put all values as objects caused a lot of problems in Realm.
        [Preserve]
        public string Value { get; set; }

        /// <summary>
        /// The cache is static and shared by all threads, guarded by CacheLock, and is filled lazily on
        /// reads and eagerly on writes.
        /// </summary>
        private static Dictionary<string, string> CachedProperties = new Dictionary<string, string>();

        /// <summary>
        /// This is the only lock object for CachedProperties, and every cache read and write in
        /// this class takes it.
        /// </summary>
        private static readonly object CacheLock = new object();

        public static string GetProperty(string propertyKey)
        {
            lock (CacheLock)
            {
                // A cache hit returns without opening Realm, and the lock is released before the
                // Realm lookup so that no lock is held during database work.
                if (CachedProperties.ContainsKey(propertyKey))
                {
                    return CachedProperties[propertyKey];
                }
            }

            using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                var query = realm.Find<RealmProperty>(propertyKey);
                // A missing key returns null and caches nothing, so each later read of that key
                // looks it up in Realm again.
                if (query != null)
                {
                    // A writer that cached the same key since the check holds a value at least as
                    // new as this read, so its entry is kept.
                    lock (CacheLock)
                    {
                        if (CachedProperties.TryGetValue(propertyKey, out var cached))
                            return cached;
                        CachedProperties[propertyKey] = query.Value;
                    }
                    // query.Value is read inside the using block, while the Realm that owns the
                    // object is still open.
                    return query.Value;
                }
                return null;
            }
        }

        public static void SetProperty(string propertyKey, string value)
        {
            using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                var findResult = realm.Find<RealmProperty>(propertyKey);
                // The lookup by primary key decides whether to update the managed object in place
                // or add a new record. Either change runs inside a write transaction, as Realm
                // requires.
                if (findResult != null)
                {
                    realm.Write(() =>
                    {
                        findResult.Value = value;
                    });
                }
                else
                {
                    realm.Write(() =>
                    {
                        realm.Add<RealmProperty>(new RealmProperty { Key = propertyKey, Value = value });
                    });
                }
            }

            // The cache is updated only after the write returns, so a write that throws leaves the
            // cache unchanged.
            lock (CacheLock)
            {
                if (CachedProperties.ContainsKey(propertyKey))
                {
                    CachedProperties[propertyKey] = value;
                }
                else
                {
                    CachedProperties.Add(propertyKey, value);
                }
            }
        }

        /// <summary>
        /// Each entry gets its own write transaction and cache update. If three entries are passed
        /// and the second write throws, the first stays stored and cached and the third is never
        /// touched.
        /// </summary>
        public static void SetMultipleProperties(Dictionary<string, string> properties)
        {
            using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                foreach (var property in properties)
                {
                    var findResult = realm.Find<RealmProperty>(property.Key);
                    if (findResult != null)
                    {
                        realm.Write(() =>
                        {
                            findResult.Value = property.Value;
                        });
                    }
                    else
                    {
                        realm.Write(() =>
                        {
                            realm.Add<RealmProperty>(new RealmProperty { Key = property.Key, Value = property.Value });
                        });
                    }

                    lock (CacheLock)
                    {
                        if (CachedProperties.ContainsKey(property.Key))
                        {
                            CachedProperties[property.Key] = property.Value;
                        }
                        else
                        {
                            CachedProperties.Add(property.Key, property.Value);
                        }
                    }
                }
            }
        }

        public static void RemoveProperty(string propertyKey)
        {
            // Removing an absent key does nothing, both in the cache and in Realm, because Find
            // returns null and nothing is removed.
            lock (CacheLock)
            {
                CachedProperties.Remove(propertyKey);
            }
            
            using (var realm = Realm.GetInstance(RealmFactory.GetConfiguration(typeof(RealmProperty))))
            {
                var findResult = realm.Find<RealmProperty>(propertyKey);
                if (findResult != null)
                {
                    realm.Write(() =>
                    {
                        realm.Remove(findResult);
                    });
                }
            }
        }

        /// <summary>
        /// Realm creates instances through this parameterless constructor, and Preserve keeps the
        /// linker from stripping it.
        /// </summary>
        [Preserve]
        public RealmProperty()
        {
        }
    }
}
