// Stands in for the app cloud's storage: what each user posts through the sync calls, kept by the cloud's sync rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer
{
    /// <summary>
    /// One stored record as the client sent it, with the server's own change time and, for
    /// children of a boat, the boat's cloud id.
    /// </summary>
    public class Rec
    {
        public JsonObject Data { get; set; }
        public DateTime Changed { get; set; }
        public string BoatId { get; set; }
    }

    public class UserData
    {
        public Dictionary<string, Dictionary<string, Rec>> Sections { get; set; } = new Dictionary<string, Dictionary<string, Rec>>();

        public Dictionary<string, Rec> Section(string name)
        {
            if (!Sections.TryGetValue(name, out var section)) { Sections[name] = section = new Dictionary<string, Rec>(); }
            return section;
        }
    }

    public class State
    {
        public Dictionary<string, UserData> Users { get; set; } = new Dictionary<string, UserData>();
        public Dictionary<string, JsonObject> Devices { get; set; } = new Dictionary<string, JsonObject>();
        public List<JsonObject> AppStarts { get; set; } = new List<JsonObject>();
        public List<JsonObject> AppConnections { get; set; } = new List<JsonObject>();
        public Dictionary<string, JsonObject> PushRegistrations { get; set; } = new Dictionary<string, JsonObject>();
        public List<JsonObject> ReadReceipts { get; set; } = new List<JsonObject>();

        public UserData User(string userId)
        {
            if (!Users.TryGetValue(userId, out var user)) { Users[userId] = user = new UserData(); }
            return user;
        }
    }

    /// <summary>
    /// Holds the state in memory behind one lock; when a file is named, loads it at start and
    /// writes it after every change.
    /// </summary>
    public class Store
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        readonly object _lock = new object();
        readonly string _file;
        readonly State _state;

        public Store(string file)
        {
            _file = file;
            _state = !string.IsNullOrEmpty(file) && File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file), Json) : new State();
        }

        public T Read<T>(Func<State, T> work)
        {
            lock (_lock) { return work(_state); }
        }

        public T Write<T>(Func<State, T> work)
        {
            lock (_lock)
            {
                var result = work(_state);
                if (!string.IsNullOrEmpty(_file))
                {
                    File.WriteAllText(_file + ".tmp", JsonSerializer.Serialize(_state, Json));
                    File.Move(_file + ".tmp", _file, true);
                }
                return result;
            }
        }
    }

    public static class Sync
    {
        public static string Str(JsonNode node, string name)
        {
            return node is JsonObject o && o[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
        }

        public static long Ticks(JsonObject o)
        {
            return o?["LastModifiedDate"] is JsonValue v && v.TryGetValue<long>(out var t) ? t : 0;
        }

        public static bool IsDeleted(JsonObject o)
        {
            return o["IsDeleted"] is JsonValue v && v.TryGetValue<bool>(out var d) && d;
        }

        public static IEnumerable<JsonObject> Objects(JsonNode list)
        {
            return (list as JsonArray ?? new JsonArray()).OfType<JsonObject>();
        }

        /// <summary>
        /// Stores the record when it is new or at least as new as the stored copy (LastModifiedDate
        /// ticks, kept as sent). Nested items (itemsName) are merged by their own RealmId with the same
        /// rule and never removed. The change time moves only when the stored content changes.
        /// </summary>
        public static void Upsert(Dictionary<string, Rec> section, string key, JsonObject incoming, string itemsName, string boatId, DateTime now)
        {
            if (string.IsNullOrEmpty(key)) { return; }
            section.TryGetValue(key, out var old);
            var data = old != null && Ticks(incoming) < Ticks(old.Data) ? (JsonObject)old.Data.DeepClone() : (JsonObject)incoming.DeepClone();
            if (itemsName != null)
            {
                data[itemsName] = MergeItems(old?.Data[itemsName], incoming[itemsName]);
            }
            if (old == null || !JsonNode.DeepEquals(old.Data, data) || (boatId != null && boatId != old.BoatId))
            {
                section[key] = new Rec { Data = data, Changed = now, BoatId = boatId ?? old?.BoatId };
            }
        }

        static JsonArray MergeItems(JsonNode stored, JsonNode incoming)
        {
            var items = Objects(stored).Select(i => (JsonObject)i.DeepClone()).ToList();
            foreach (var item in Objects(incoming))
            {
                var at = items.FindIndex(i => Str(i, "RealmId") == Str(item, "RealmId"));
                if (at < 0) { items.Add((JsonObject)item.DeepClone()); }
                else if (Ticks(item) >= Ticks(items[at])) { items[at] = (JsonObject)item.DeepClone(); }
            }
            return new JsonArray(items.ToArray());
        }

        public static JsonArray All(Dictionary<string, Rec> section)
        {
            return new JsonArray(section.Values.Select(r => r.Data.DeepClone()).ToArray());
        }

        /// <summary>
        /// A record that carries a UserId but was made before sign-in ("") is filed under the token user.
        /// </summary>
        static JsonObject Owned(JsonObject record, string user)
        {
            if (record.ContainsKey("UserId") && string.IsNullOrEmpty(Str(record, "UserId")))
            {
                record = (JsonObject)record.DeepClone();
                record["UserId"] = user;
            }
            return record;
        }

        public static JsonArray SyncList(UserData user, string userId, string section, JsonNode list, string keyName, string itemsName, DateTime now)
        {
            var stored = user.Section(section);
            foreach (var record in Objects(list))
            {
                Upsert(stored, Str(record, keyName) ?? Str(record, "RealmId"), Owned(record, userId), itemsName, null, now);
            }
            return All(stored);
        }

        /// <summary>
        /// Boats come up as BoatProfileData and go down as BoatProfileViewModel: ModuleId becomes
        /// ModuleAddress, and the server adds the cloud Id (stable per RealmId) and its own fields.
        /// </summary>
        public static JsonArray SyncBoats(UserData user, string userId, JsonNode list, DateTime now)
        {
            var boats = user.Section("boats");
            foreach (var boat in Objects(list))
            {
                var realmId = Str(boat, "RealmId");
                if (string.IsNullOrEmpty(realmId)) { continue; }
                boats.TryGetValue(realmId, out var old);
                var data = (JsonObject)boat.DeepClone();
                data["ModuleAddress"] = data["ModuleId"]?.DeepClone();
                data.Remove("ModuleId");
                data["Id"] = Str(old?.Data, "Id") ?? Guid.NewGuid().ToString();
                data["CreatedDate"] = old?.Data["CreatedDate"]?.DeepClone() ?? now.ToString("o");
                data["CreatedBy"] = Str(old?.Data, "CreatedBy") ?? userId;
                data["LastModifiedBy"] = userId;
                data["ShareCode"] = old?.Data["ShareCode"]?.DeepClone();
                data["IsShared"] = old?.Data["IsShared"]?.DeepClone() ?? false;
                Upsert(boats, realmId, data, null, null, now);
            }
            return All(boats);
        }

        /// <summary>
        /// Engines, maintenance logs and faults come in one bucket per boat. Each child's boat is
        /// found by the bucket's cloud id, else by the child's RealmBoatProfileId; children of no
        /// known boat are skipped. The reply holds one bucket per boat not marked deleted.
        /// </summary>
        public static JsonArray SyncBuckets(UserData user, JsonNode buckets, string listName, string section, string itemsName, DateTime now)
        {
            var boats = user.Section("boats");
            var stored = user.Section(section);
            foreach (var bucket in Objects(buckets))
            {
                var bucketBoatId = Str(bucket, "BoatProfileId");
                foreach (var child in Objects(bucket[listName]))
                {
                    var boat = boats.Values.FirstOrDefault(b => bucketBoatId != null && Str(b.Data, "Id") == bucketBoatId);
                    if (boat == null) { boats.TryGetValue(Str(child, "RealmBoatProfileId") ?? "", out boat); }
                    if (boat == null) { continue; }
                    var record = child;
                    if (string.IsNullOrEmpty(Str(child, "RealmBoatProfileId")))
                    {
                        record = (JsonObject)child.DeepClone();
                        record["RealmBoatProfileId"] = Str(boat.Data, "RealmId");
                    }
                    Upsert(stored, Str(record, "RealmId"), record, itemsName, Str(boat.Data, "Id"), now);
                }
            }
            var reply = new JsonArray();
            foreach (var boat in boats.Values.Where(b => !IsDeleted(b.Data)))
            {
                var id = Str(boat.Data, "Id");
                reply.Add(new JsonObject
                {
                    ["BoatProfileId"] = id,
                    [listName] = new JsonArray(stored.Values.Where(r => r.BoatId == id).Select(r => r.Data.DeepClone()).ToArray())
                });
            }
            return reply;
        }

        public static readonly string[] MomentKinds = { "Fish", "Geo", "Hazard", "Photo", "Speed", "Fuel" };

        public static JsonObject SyncMoments(UserData user, string userId, JsonObject body, DateTime now)
        {
            var boats = user.Section("boats");
            var reply = new JsonObject { ["UserId"] = userId };
            foreach (var kind in MomentKinds)
            {
                var stored = user.Section("moments." + kind);
                foreach (var moment in Objects(body[kind + "Moments"]))
                {
                    var record = moment;
                    // A fuel moment made before its boat synced gets the boat's cloud id from its RealmBoatProfileId.
                    if (kind == "Fuel" && string.IsNullOrEmpty(Str(moment, "BoatProfileId")) && boats.TryGetValue(Str(moment, "RealmBoatProfileId") ?? "", out var boat))
                    {
                        record = (JsonObject)moment.DeepClone();
                        record["BoatProfileId"] = Str(boat.Data, "Id");
                    }
                    Upsert(stored, Str(record, "RealmId"), record, null, null, now);
                }
                reply[kind + "Moments"] = All(stored);
            }
            return reply;
        }

        /// <summary>
        /// The client sends its last sync time as text (invariant "U" format, UTC). True when any
        /// record of the sections (section names, or prefixes ending in '.') changed after it, or
        /// when the text can't be read.
        /// </summary>
        public static bool ChangedSince(UserData user, string since, Func<string, Rec, bool> include)
        {
            if (!DateTime.TryParse(since, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var time))
            {
                return true;
            }
            return user.Sections.Any(s => s.Value.Values.Any(r => r.Changed > time && include(s.Key, r)));
        }
    }
}
