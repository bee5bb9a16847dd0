// Stand-in for the Realm object database: the in-memory tables of one file, its transactions and its JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    /// <summary>One stored row: its committed values, the values that woven objects read and write
    /// while managed, and the objects attached to it (the first one is the one queries return).</summary>
    internal class Entry
    {
        public Table Table;
        public object Key;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        public Dictionary<string, object> Live = new Dictionary<string, object>();
        public List<RealmObject> Instances = new List<RealmObject>();
    }

    internal class Table
    {
        public Store Store;
        public string Name;
        public string PrimaryKey;
        public Dictionary<string, string> Columns = new Dictionary<string, string>();
        public List<Entry> Rows = new List<Entry>();
        public Dictionary<object, Entry> ByKey = new Dictionary<object, Entry>();

        public object KeyOf(Dictionary<string, object> row)
        {
            if (PrimaryKey == null)
                return new object();
            row.TryGetValue(PrimaryKey, out var value);
            return Values.Key(value);
        }

        public void Insert(Entry entry)
        {
            entry.Table = this;
            Rows.Add(entry);
            ByKey[entry.Key] = entry;
        }

        public void Delete(Entry entry)
        {
            Rows.Remove(entry);
            ByKey.Remove(entry.Key);
        }
    }

    internal class TxState
    {
        public List<Entry> Added = new List<Entry>();
        public List<KeyValuePair<Entry, List<KeyValuePair<RealmObject, Realm>>>> Removed = new List<KeyValuePair<Entry, List<KeyValuePair<RealmObject, Realm>>>>();
        public List<KeyValuePair<RealmObject, object[]>> Attached = new List<KeyValuePair<RealmObject, object[]>>();
    }

    /// <summary>
    /// All realms opened on one path share one Store. Every operation runs under the one lock
    /// Sync, which a write transaction holds until it ends; objects are not tied to threads.
    /// </summary>
    internal class Store
    {
        /// <summary>
        /// Realm confines a managed object to the thread of its realm and throws on use from
        /// another thread; here one static lock serves every store and every thread.
        /// </summary>
        public static readonly object Sync = new object();
        public static readonly Dictionary<string, Store> Registry = new Dictionary<string, Store>();

        public string Path;
        public ulong SchemaVersion;
        public string KeyHash;
        public Dictionary<string, Table> Tables = new Dictionary<string, Table>();
        public int OpenCount;
        public bool Dropped;
        public bool Migrating;
        public int Depth;
        public TxState Tx;
        /// <summary>The live objects and properties the last commit changed, told after the lock is let go.</summary>
        public List<KeyValuePair<RealmObject, string>> Notices = new List<KeyValuePair<RealmObject, string>>();

        /// <summary>Finds, loads or creates the store of a configuration, migrating it if its
        /// version is older. Caller holds Sync.</summary>
        public static Store Open(RealmConfiguration config)
        {
            var path = config.DatabasePath;
            var hash = Hash(config.EncryptionKey);
            Registry.TryGetValue(path, out var store);
            if (store != null && !File.Exists(path))
            {
                // The file was deleted behind our back: start again from nothing.
                store.Drop();
                store = null;
            }
            if (store == null)
            {
                if (File.Exists(path))
                {
                    store = Load(path);
                    if (store.KeyHash != hash)
                        throw new IOException("Unable to open " + path + ": the encryption key does not match the file.");
                }
                else
                {
                    store = new Store { Path = path, SchemaVersion = config.SchemaVersion, KeyHash = hash };
                    store.Save();
                }
                Registry[path] = store;
            }
            else if (store.KeyHash != hash)
            {
                throw new IOException("Unable to open " + path + ": the encryption key does not match the file.");
            }

            if (!store.Migrating && store.SchemaVersion != config.SchemaVersion)
            {
                if (store.SchemaVersion > config.SchemaVersion)
                {
                    if (store.OpenCount == 0)
                        store.Drop();
                    throw new InvalidOperationException("Provided schema version " + config.SchemaVersion + " is less than last set version " + store.SchemaVersion + " of " + path + ".");
                }
                store.Migrate(config);
            }
            return store;
        }

        private void Migrate(RealmConfiguration config)
        {
            var oldVersion = SchemaVersion;
            Migrating = true;
            try
            {
                if (config.MigrationCallback != null)
                {
                    var old = Clone();
                    config.MigrationCallback(new Migration(new Realm(old, config, false), new Realm(this, config, false)), oldVersion);
                }
                SchemaVersion = config.SchemaVersion;
                Save();
            }
            catch
            {
                // The file stays at its old version, so the next open migrates again.
                if (OpenCount == 0)
                    Drop();
                throw;
            }
            finally
            {
                Migrating = false;
            }
        }

        /// <summary>Forgets the store: its objects become unmanaged and open realms move to a new store.</summary>
        public void Drop()
        {
            foreach (var entry in Tables.Values.SelectMany(t => t.Rows))
            {
                foreach (var obj in entry.Instances.ToList())
                    Detach(obj);
            }
            Dropped = true;
            if (Path != null && Registry.TryGetValue(Path, out var current) && current == this)
                Registry.Remove(Path);
        }

        public Table GetTable(string name)
        {
            Tables.TryGetValue(name, out var table);
            return table;
        }

        public Table GetTable(ObjectSchema schema)
        {
            if (!Tables.TryGetValue(schema.Name, out var table))
            {
                table = new Table { Store = this, Name = schema.Name, PrimaryKey = schema.PrimaryKey?.Name };
                Tables[schema.Name] = table;
            }
            // Realm throws RealmMigrationNeededException when a class's properties differ from the
            // file's without a higher SchemaVersion; here the columns are merged into the table
            // without any check.
            foreach (var column in schema.Tags)
                table.Columns[column.Key] = column.Value;
            return table;
        }

        /// <summary>The object joins the row and takes the given row values.</summary>
        public static void Attach(RealmObject obj, Entry entry, Realm realm, Dictionary<string, object> row)
        {
            obj._realm = realm;
            obj._entry = entry;
            entry.Instances.Add(obj);
            ObjectSchema.Of(obj.GetType()).Write(obj, row);
        }

        /// <summary>The object leaves its row and keeps the values it had, as an unmanaged object.</summary>
        public static void Detach(RealmObject obj)
        {
            var schema = ObjectSchema.Of(obj.GetType());
            var values = schema.Snapshot(obj);
            obj._entry?.Instances.Remove(obj);
            obj._realm = null;
            obj._entry = null;
            schema.Restore(obj, values);
        }

        public void Remove(Entry entry)
        {
            entry.Table.Delete(entry);
            var instances = entry.Instances.Select(o => new KeyValuePair<RealmObject, Realm>(o, o._realm)).ToList();
            foreach (var obj in instances)
                Detach(obj.Key);
            Tx.Removed.Add(new KeyValuePair<Entry, List<KeyValuePair<RealmObject, Realm>>>(entry, instances));
        }

        public void BeginTx()
        {
            // Nested begins are counted and only the outermost end commits or rolls back; Realm
            // itself refuses to begin a write transaction inside another one.
            if (Depth++ == 0)
                Tx = new TxState();
        }

        public void EndTx(bool commit)
        {
            if (--Depth > 0)
                return;
            try
            {
                if (commit)
                    Commit();
                else
                    Rollback();
            }
            finally
            {
                Tx = null;
            }
        }

        /// <summary>Takes every change made to attached objects into their rows, gives the rows
        /// back to every attached copy (dates come back in UTC), notes their changed properties for
        /// PropertyChanged, and writes the file.</summary>
        private void Commit()
        {
            var changes = new List<KeyValuePair<Entry, Dictionary<string, object>>>();
            foreach (var entry in Tables.Values.SelectMany(t => t.Rows))
            {
                if (entry.Instances.Count == 0)
                    continue;
                var row = new Dictionary<string, object>(entry.Values);
                var changed = false;
                foreach (var obj in entry.Instances)
                {
                    foreach (var value in ObjectSchema.Of(obj.GetType()).Read(obj))
                    {
                        if (!entry.Values.TryGetValue(value.Key, out var old) || !Values.Same(old, value.Value))
                        {
                            row[value.Key] = value.Value;
                            changed = true;
                        }
                    }
                }
                if (!changed)
                    continue;
                var pk = entry.Table.PrimaryKey;
                if (pk != null && entry.Values.ContainsKey(pk) && !Values.Same(entry.Values[pk], row[pk]))
                {
                    Rollback();
                    throw new InvalidOperationException("Once set, the primary key " + entry.Table.Name + "." + pk + " cannot be changed.");
                }
                changes.Add(new KeyValuePair<Entry, Dictionary<string, object>>(entry, row));
            }
            foreach (var change in changes)
            {
                var names = change.Value.Where(v => !change.Key.Values.TryGetValue(v.Key, out var old) || !Values.Same(old, v.Value)).Select(v => v.Key).ToList();
                change.Key.Values = change.Value;
                foreach (var obj in change.Key.Instances)
                {
                    ObjectSchema.Of(obj.GetType()).Write(obj, change.Value);
                    Notices.AddRange(names.Select(name => new KeyValuePair<RealmObject, string>(obj, name)));
                }
            }
            if (changes.Count > 0 || Tx.Added.Count > 0 || Tx.Removed.Count > 0)
                Save();
        }

        /// <summary>Undoes removals and additions and gives every attached object its committed values back.</summary>
        private void Rollback()
        {
            for (var i = Tx.Removed.Count - 1; i >= 0; i--)
            {
                var entry = Tx.Removed[i].Key;
                entry.Table.Insert(entry);
                foreach (var obj in Tx.Removed[i].Value)
                    Attach(obj.Key, entry, obj.Value, entry.Values);
            }
            foreach (var entry in Tx.Added)
            {
                entry.Table.Delete(entry);
                foreach (var obj in entry.Instances.ToList())
                    Detach(obj);
            }
            foreach (var attached in Tx.Attached)
            {
                if (attached.Key._entry != null)
                    Detach(attached.Key);
                ObjectSchema.Of(attached.Key.GetType()).Restore(attached.Key, attached.Value);
            }
            foreach (var entry in Tables.Values.SelectMany(t => t.Rows))
            {
                foreach (var obj in entry.Instances)
                    ObjectSchema.Of(obj.GetType()).Write(obj, entry.Values);
            }
        }

        public Store Clone()
        {
            var copy = new Store { SchemaVersion = SchemaVersion, KeyHash = KeyHash };
            foreach (var table in Tables.Values)
            {
                var t = new Table { Store = copy, Name = table.Name, PrimaryKey = table.PrimaryKey, Columns = new Dictionary<string, string>(table.Columns) };
                foreach (var entry in table.Rows)
                    t.Insert(new Entry { Key = entry.Key, Values = new Dictionary<string, object>(entry.Values) });
                copy.Tables[t.Name] = t;
            }
            return copy;
        }

        /// <summary>
        /// Realm encrypts the whole file with the key; this stub writes the rows as plain JSON and
        /// keeps only this SHA-256 hash of the key, which Open compares in order to refuse a
        /// different key.
        /// </summary>
        public static string Hash(byte[] key)
        {
            if (key == null)
                return null;
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(key));
        }

        // File form: { schemaVersion, keyHash, tables: { Name: { primaryKey, columns: { col: tag }, rows: [ { col: value } ] } } }

        public void Save()
        {
            if (Path != null)
                WriteFile(Path, SchemaVersion, KeyHash);
        }

        public void WriteFile(string path, ulong version, string keyHash)
        {
            var tables = new JObject();
            foreach (var table in Tables.Values)
            {
                var rows = new JArray();
                foreach (var entry in table.Rows)
                {
                    var row = new JObject();
                    foreach (var value in entry.Values)
                    {
                        table.Columns.TryGetValue(value.Key, out var tag);
                        row[value.Key] = ToJson(value.Value, tag ?? Values.TagOf(value.Value?.GetType() ?? typeof(string)));
                    }
                    rows.Add(row);
                }
                tables[table.Name] = new JObject
                {
                    ["primaryKey"] = table.PrimaryKey,
                    ["columns"] = JObject.FromObject(table.Columns),
                    ["rows"] = rows,
                };
            }
            var file = new JObject { ["schemaVersion"] = version, ["keyHash"] = keyHash, ["tables"] = tables };
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            // Realm writes its own binary file format; this stub writes the JSON form above, so a
            // file written by either one cannot be opened by the other.
            File.WriteAllText(temp, file.ToString(Formatting.None));
            File.Move(temp, path, true);
        }

        public static Store Load(string path)
        {
            JObject file;
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                file = JObject.Load(reader);
            var store = new Store { Path = path, SchemaVersion = (ulong)file["schemaVersion"], KeyHash = (string)file["keyHash"] };
            foreach (var property in ((JObject)file["tables"]).Properties())
            {
                var json = (JObject)property.Value;
                var table = new Table { Store = store, Name = property.Name, PrimaryKey = (string)json["primaryKey"] };
                foreach (var column in ((JObject)json["columns"]).Properties())
                    table.Columns[column.Name] = (string)column.Value;
                foreach (JObject jrow in (JArray)json["rows"])
                {
                    var row = new Dictionary<string, object>();
                    foreach (var cell in jrow.Properties())
                    {
                        table.Columns.TryGetValue(cell.Name, out var tag);
                        row[cell.Name] = FromJson(cell.Value, tag ?? "string");
                    }
                    table.Insert(new Entry { Key = table.KeyOf(row), Values = row });
                }
                store.Tables[table.Name] = table;
            }
            return store;
        }

        private static JToken ToJson(object value, string tag)
        {
            if (value == null)
                return JValue.CreateNull();
            switch (tag.TrimEnd('?'))
            {
                case "date": return new JValue(((DateTimeOffset)value).UtcTicks);
                case "data": return new JValue(Convert.ToBase64String((byte[])value));
                case "decimal": return new JValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
                case "guid": return new JValue(value.ToString());
                case "char": return new JValue((int)(char)value);
                default: return new JValue(value);
            }
        }

        private static object FromJson(JToken token, string tag)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            switch (tag.TrimEnd('?'))
            {
                case "string": return (string)token;
                case "bool": return (bool)token;
                case "char": return (char)(int)token;
                case "byte": return (byte)token;
                case "short": return (short)token;
                case "int": return (int)token;
                case "long": return (long)token;
                case "float": return (float)(double)token;
                case "double": return (double)token;
                case "decimal": return decimal.Parse((string)token, CultureInfo.InvariantCulture);
                case "date": return new DateTimeOffset((long)token, TimeSpan.Zero);
                case "guid": return Guid.Parse((string)token);
                case "data": return Convert.FromBase64String((string)token);
                default: return token.ToString();
            }
        }
    }
}
