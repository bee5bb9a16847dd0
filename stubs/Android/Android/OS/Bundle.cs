// Stand-in for Android.OS.Bundle (Mono.Android): a map of keys to values, as an activity's saved
// state and an intent's extras.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        /// <summary>
        /// A null source gives an empty bundle here, while Android's copy constructor reads the
        /// source's fields and throws on null.
        /// </summary>
        public Bundle(Bundle other)
        {
            if (other != null)
                foreach (var pair in other._values)
                    _values[pair.Key] = pair.Value;
        }

        public int Size() => _values.Count;

        public bool IsEmpty => _values.Count == 0;

        public ICollection<string> KeySet() => new List<string>(_values.Keys);

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void Remove(string key) => _values.Remove(key);

        public void Clear() => _values.Clear();

        public void PutAll(Bundle other)
        {
            foreach (var pair in other._values)
                _values[pair.Key] = pair.Value;
        }

        public void PutString(string key, string value) => _values[key] = value;

        public void PutInt(string key, int value) => _values[key] = value;

        public void PutLong(string key, long value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public void PutDouble(string key, double value) => _values[key] = value;

        public void PutParcelable(string key, Java.Lang.Object value) => _values[key] = value;

        /// <summary>Null when the key is missing or holds something other than a string.</summary>
        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;

        public int GetInt(string key, int defaultValue = 0) => Get(key) is int value ? value : defaultValue;

        public long GetLong(string key, long defaultValue = 0) => Get(key) is long value ? value : defaultValue;

        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool value ? value : defaultValue;

        public double GetDouble(string key, double defaultValue = 0) => Get(key) is double value ? value : defaultValue;

        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;

        public override string ToString() => "Bundle[{" + string.Join(", ", System.Linq.Enumerable.Select(_values, p => p.Key + "=" + p.Value)) + "}]";
    }
}
