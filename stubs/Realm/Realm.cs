// Stand-in for the Realm object database's Realm class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Realms
{
    /// <summary>
    /// A handle on the store of one file. Every handle on a path shares that path's objects; a
    /// handle may be used from any thread, and still writes after Dispose.
    /// </summary>
    public class Realm : IDisposable
    {
        private Store _store;
        private readonly Store _counted;
        /// <summary>
        /// The _disposed flag only stops a handle from moving to a new store in S and makes Dispose
        /// run once, so a disposed handle still reads and writes. Realm itself throws on any use of
        /// a disposed instance, and on use from any thread but the one that opened it.
        /// </summary>
        private bool _disposed;

        internal Realm(Store store, RealmConfiguration config, bool counted)
        {
            _store = store;
            _counted = counted ? store : null;
            Config = config;
        }

        public RealmConfiguration Config { get; }

        /// <summary>The store; an open realm whose file was deleted since moves to a new one. Caller holds Store.Sync.</summary>
        internal Store S
        {
            get
            {
                if (_store.Dropped && _store.Path != null)
                {
                    if (_disposed)
                        throw new ObjectDisposedException(nameof(Realm), "The file of this closed realm was deleted.");
                    _store = Store.Open(Config);
                }
                return _store;
            }
        }

        /// <summary>Opens the file of the configuration, creating it if missing and running the
        /// migration callback if the file has an older schema version.</summary>
        public static Realm GetInstance(RealmConfiguration config = null)
        {
            config = config ?? new RealmConfiguration();
            lock (Store.Sync)
            {
                var store = Store.Open(config);
                store.OpenCount++;
                return new Realm(store, config, true);
            }
        }

        /// <summary>All objects of a class. Each enumeration reads the rows as they are then, so
        /// removing objects while looping over a query is safe.</summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            CheckClass(typeof(T));
            return RealmQuery<T>.Create(new Rows<T>(this));
        }

        /// <summary>The rows of a class by name, as dynamic objects whose members read and write the row.</summary>
        public IQueryable<dynamic> All(string className)
        {
            return RealmQuery<object>.Create(new DynamicRows(this, className));
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            CheckClass(typeof(T));
            lock (Store.Sync)
            {
                var table = S.GetTable(ObjectSchema.Of(typeof(T)).Name);
                if (table == null)
                    return null;
                // A class without a primary key gives an InvalidOperationException here, where
                // Realm throws RealmClassLacksPrimaryKeyException.
                if (table.PrimaryKey == null)
                    throw new InvalidOperationException(typeof(T).Name + " does not have a primary key.");
                return table.ByKey.TryGetValue(Values.Key(primaryKey), out var entry) ? Materialize<T>(entry) : null;
            }
        }

        /// <summary>Adds an unmanaged object, which becomes managed. With update, an object with
        /// the same primary key takes its values; without, a duplicate key throws.</summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            lock (Store.Sync)
            {
                var store = RequireTransaction();
                if (obj._entry != null)
                {
                    if (obj._entry.Table.Store == store)
                        return obj;
                    throw new InvalidOperationException("The object is already managed by another realm.");
                }
                CheckClass(obj.GetType());
                var schema = ObjectSchema.Of(obj.GetType());
                var table = store.GetTable(schema);
                var row = schema.Read(obj);
                var key = table.KeyOf(row);
                if (table.ByKey.TryGetValue(key, out var entry))
                {
                    // A duplicate key without update gives an InvalidOperationException here,
                    // where Realm throws RealmDuplicatePrimaryKeyValueException.
                    if (!update)
                        throw new InvalidOperationException("An object of class " + table.Name + " with primary key " + row[table.PrimaryKey] + " already exists.");
                }
                else
                {
                    entry = new Entry { Key = key };
                    table.Insert(entry);
                    store.Tx.Added.Add(entry);
                }
                store.Tx.Attached.Add(new KeyValuePair<RealmObject, object[]>(obj, schema.Snapshot(obj)));
                foreach (var other in entry.Instances)
                    ObjectSchema.Of(other.GetType()).Write(other, row);
                Store.Attach(obj, entry, this, row);
                return obj;
            }
        }

        public void Remove(RealmObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            lock (Store.Sync)
            {
                var store = RequireTransaction();
                if (obj._entry == null)
                    throw new InvalidOperationException("Object is not managed by Realm, so it cannot be removed.");
                if (obj._entry.Table.Store != store)
                    throw new InvalidOperationException("The object is managed by another realm.");
                store.Remove(obj._entry);
            }
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            CheckClass(typeof(T));
            lock (Store.Sync)
            {
                var store = RequireTransaction();
                var table = store.GetTable(ObjectSchema.Of(typeof(T)).Name);
                if (table == null)
                    return;
                foreach (var entry in table.Rows.ToList())
                    store.Remove(entry);
            }
        }

        /// <summary>Starts a write transaction; it holds the store lock until Commit or Dispose,
        /// and Dispose without Commit undoes its changes. A nested one joins the outer one.</summary>
        public Transaction BeginWrite()
        {
            Monitor.Enter(Store.Sync);
            try
            {
                var store = S;
                // A write begun while one is already open joins the open one here. Realm refuses
                // to begin a second write transaction on the same instance.
                store.BeginTx();
                return new Transaction(store);
            }
            catch
            {
                Monitor.Exit(Store.Sync);
                throw;
            }
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>Writes the committed data to the configuration's file, keeping this file's
        /// schema version. Throws if that file exists.</summary>
        public void WriteCopy(RealmConfiguration config)
        {
            lock (Store.Sync)
            {
                var store = S;
                var target = config.DatabasePath;
                if (File.Exists(target))
                    throw new IOException("File at path '" + target + "' already exists.");
                if (Store.Registry.TryGetValue(target, out var stale))
                    stale.Drop();
                store.WriteFile(target, store.SchemaVersion, Store.Hash(config.EncryptionKey));
            }
        }

        /// <summary>Rewrites the file; false if it is missing or still open.</summary>
        public static bool Compact(RealmConfiguration config = null)
        {
            config = config ?? new RealmConfiguration();
            lock (Store.Sync)
            {
                var path = config.DatabasePath;
                Store.Registry.TryGetValue(path, out var store);
                if (!File.Exists(path))
                {
                    store?.Drop();
                    return false;
                }
                if (store == null)
                {
                    store = Store.Load(path);
                    if (store.KeyHash != Store.Hash(config.EncryptionKey))
                        throw new IOException("Unable to open " + path + ": the encryption key does not match the file.");
                }
                else if (store.OpenCount > 0)
                {
                    return false;
                }
                store.Save();
                return true;
            }
        }

        /// <summary>Deletes the file; nothing happens if it is missing. Throws while a realm on it is open.</summary>
        public static void DeleteRealm(RealmConfiguration configuration)
        {
            lock (Store.Sync)
            {
                var path = configuration.DatabasePath;
                if (Store.Registry.TryGetValue(path, out var store))
                {
                    if (store.OpenCount > 0)
                        throw new InvalidOperationException("Cannot delete " + path + " while a realm on it is open.");
                    store.Drop();
                }
                if (File.Exists(path))
                    File.Delete(path);
                if (File.Exists(path + ".tmp"))
                    File.Delete(path + ".tmp");
            }
        }

        public void Dispose()
        {
            lock (Store.Sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                if (_counted != null)
                    _counted.OpenCount--;
            }
        }

        private Store RequireTransaction()
        {
            var store = S;
            // Writing with no transaction open gives an InvalidOperationException here, where
            // Realm throws RealmInvalidTransactionException.
            if (store.Tx == null)
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            return store;
        }

        private void CheckClass(Type type)
        {
            if (Config.ObjectClasses != null && !Config.ObjectClasses.Contains(type))
                throw new ArgumentException("The class " + type.Name + " is not in the limited set of classes for this realm.");
        }

        /// <summary>The object of a row: the one already attached, else a new one. Caller holds Store.Sync.</summary>
        internal T Materialize<T>(Entry entry) where T : RealmObject
        {
            if (entry.Instances.Count > 0)
                return (T)entry.Instances[0];
            // The constructor may open realms (models build their repository there).
            var obj = (T)Activator.CreateInstance(typeof(T), true);
            if (entry.Instances.Count > 0)
                return (T)entry.Instances[0];
            Store.Attach(obj, entry, this, entry.Values);
            return obj;
        }

        private class Rows<T> : IEnumerable<T> where T : RealmObject
        {
            private readonly Realm _realm;

            public Rows(Realm realm)
            {
                _realm = realm;
            }

            public IEnumerator<T> GetEnumerator()
            {
                lock (Store.Sync)
                {
                    var table = _realm.S.GetTable(ObjectSchema.Of(typeof(T)).Name);
                    var rows = table == null ? new List<Entry>() : table.Rows.ToList();
                    return rows.Select(_realm.Materialize<T>).ToList().GetEnumerator();
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class DynamicRows : IEnumerable<object>
        {
            private readonly Realm _realm;
            private readonly string _className;

            public DynamicRows(Realm realm, string className)
            {
                _realm = realm;
                _className = className;
            }

            public IEnumerator<object> GetEnumerator()
            {
                lock (Store.Sync)
                {
                    var table = _realm.S.GetTable(_className);
                    var rows = table == null ? new List<Entry>() : table.Rows.ToList();
                    return rows.Select(e => (object)new DynamicRow(e)).ToList().GetEnumerator();
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Store _store;
        private bool _done;

        internal Transaction(Store store)
        {
            _store = store;
        }

        public void Commit()
        {
            if (_done)
                throw new InvalidOperationException("The transaction has already ended.");
            _done = true;
            List<KeyValuePair<RealmObject, string>> notices;
            try
            {
                _store.EndTx(true);
            }
            finally
            {
                notices = _store.Notices;
                _store.Notices = new List<KeyValuePair<RealmObject, string>>();
                Monitor.Exit(Store.Sync);
            }
            foreach (var notice in notices)
                notice.Key.RaisePropertyChanged(notice.Value);
        }

        public void Dispose()
        {
            if (_done)
                return;
            _done = true;
            try
            {
                _store.EndTx(false);
            }
            finally
            {
                Monitor.Exit(Store.Sync);
            }
        }
    }
}
