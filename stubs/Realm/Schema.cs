// Stand-in for the Realm object database: which properties of a class are stored, and how values are kept.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Realms
{
    /// <summary>
    /// The stored properties of a class: instance properties (public or not, down to RealmObject)
    /// with a getter and a setter that are auto-properties or marked [WovenProperty], less [Ignored].
    /// </summary>
    internal class ObjectSchema
    {
        private static readonly ConcurrentDictionary<Type, ObjectSchema> Cache = new ConcurrentDictionary<Type, ObjectSchema>();

        public Type Type;
        public string Name;
        public List<PropertyInfo> Properties = new List<PropertyInfo>();
        public Dictionary<string, string> Tags = new Dictionary<string, string>();
        public PropertyInfo PrimaryKey;

        public static ObjectSchema Of(Type type)
        {
            return Cache.GetOrAdd(type, Build);
        }

        private static ObjectSchema Build(Type type)
        {
            var schema = new ObjectSchema { Type = type, Name = type.Name };
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; t != null && t != typeof(RealmObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(flags))
                {
                    // Realm keeps getter-only IList<T> properties as to-many collections; with no
                    // setter they are skipped here, so their items are not stored.
                    if (p.GetIndexParameters().Length > 0 || !p.CanRead || !p.CanWrite || schema.Tags.ContainsKey(p.Name))
                        continue;
                    if (p.IsDefined(typeof(IgnoredAttribute), true))
                        continue;
                    var auto = t.GetField("<" + p.Name + ">k__BackingField", flags) != null;
                    if (!auto && !p.IsDefined(typeof(WovenPropertyAttribute), true))
                        continue;
                    var tag = Values.TagOf(p.PropertyType);
                    // A property whose type is another RealmObject is a link in Realm, but it has
                    // no tag here and ends in this exception; Realm's weaver reports a property it
                    // cannot store when the app is built, not when it runs.
                    if (tag == null)
                        throw new NotSupportedException(type.Name + "." + p.Name + ": a property of type " + p.PropertyType + " cannot be stored; mark it [Ignored].");
                    schema.Properties.Add(p);
                    schema.Tags[p.Name] = tag;
                    if (p.IsDefined(typeof(PrimaryKeyAttribute), true))
                        schema.PrimaryKey = p;
                }
            }
            return schema;
        }

        /// <summary>The stored values of an object, in row form.</summary>
        public Dictionary<string, object> Read(RealmObject obj)
        {
            var row = new Dictionary<string, object>();
            foreach (var p in Properties)
                row[p.Name] = Values.ToRow(p.GetValue(obj), p.PropertyType);
            return row;
        }

        /// <summary>Sets the object's properties from a row, touching only those that differ.</summary>
        public void Write(RealmObject obj, Dictionary<string, object> row)
        {
            foreach (var p in Properties)
            {
                row.TryGetValue(p.Name, out var stored);
                var value = Values.FromRow(stored, p.PropertyType);
                if (!Values.Same(p.GetValue(obj), value))
                    p.SetValue(obj, value);
            }
        }

        /// <summary>The values as the object's own property types (used to give them back when it leaves a realm).</summary>
        public object[] Snapshot(RealmObject obj)
        {
            return Properties.Select(p => p.GetValue(obj)).ToArray();
        }

        public void Restore(RealmObject obj, object[] values)
        {
            for (var i = 0; i < Properties.Count; i++)
            {
                if (!Values.Same(Properties[i].GetValue(obj), values[i]))
                    Properties[i].SetValue(obj, values[i]);
            }
        }
    }

    /// <summary>
    /// Row values: strings, numbers, bool, DateTimeOffset (in UTC), byte[], Guid; enums are kept as
    /// their underlying integer. Each column has a type tag, with "?" for nullable.
    /// </summary>
    internal static class Values
    {
        private static readonly Dictionary<Type, string> Tags = new Dictionary<Type, string>
        {
            { typeof(string), "string" }, { typeof(bool), "bool" }, { typeof(char), "char" },
            { typeof(byte), "byte" }, { typeof(short), "short" }, { typeof(int), "int" }, { typeof(long), "long" },
            { typeof(float), "float" }, { typeof(double), "double" }, { typeof(decimal), "decimal" },
            { typeof(DateTimeOffset), "date" }, { typeof(Guid), "guid" }, { typeof(byte[]), "data" },
        };

        public static string TagOf(Type type)
        {
            var inner = Nullable.GetUnderlyingType(type);
            var t = inner ?? type;
            // Realm does not store enum properties; this stub accepts them and keeps the
            // underlying integer.
            if (t.IsEnum)
                t = Enum.GetUnderlyingType(t);
            if (!Tags.TryGetValue(t, out var tag))
                return null;
            return inner != null ? tag + "?" : tag;
        }

        public static Type TypeOf(string tag)
        {
            var nullable = tag.EndsWith("?");
            var name = nullable ? tag.Substring(0, tag.Length - 1) : tag;
            var type = Tags.First(kv => kv.Value == name).Key;
            return nullable ? typeof(Nullable<>).MakeGenericType(type) : type;
        }

        public static object ToRow(object value, Type type)
        {
            if (value == null)
                return null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum)
                return Convert.ChangeType(value, Enum.GetUnderlyingType(t), CultureInfo.InvariantCulture);
            if (value is DateTimeOffset date)
                return date.ToUniversalTime();
            if (value is byte[] data)
                return data.ToArray();
            return value;
        }

        public static object FromRow(object value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return type.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            if (t.IsEnum)
                return Enum.ToObject(t, value);
            if (t.IsInstanceOfType(value))
                return value is byte[] data ? data.ToArray() : value;
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        public static bool Same(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            if (a is DateTimeOffset da && b is DateTimeOffset db)
                return da.EqualsExact(db);
            if (a is byte[] ba && b is byte[] bb)
                return ba.SequenceEqual(bb);
            return a.GetType() == b.GetType() && a.Equals(b);
        }

        /// <summary>Dictionary key for a primary key value.</summary>
        public static object Key(object value)
        {
            if (value == null)
                return NullKey;
            if (value is string)
                return value;
            if (value is Guid)
                return value;
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static readonly object NullKey = new object();
    }
}
