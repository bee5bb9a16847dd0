// Stand-in for the Realm object database's dynamic (by class name) objects, used by migrations.
using System.Collections.Generic;
using System.Dynamic;

namespace Realms
{
    /// <summary>A row read by member name; setting a member the class lacks adds that column.</summary>
    internal class DynamicRow : DynamicObject
    {
        private readonly Entry _entry;

        public DynamicRow(Entry entry)
        {
            _entry = entry;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            lock (Store.Sync)
            {
                if (_entry.Values.TryGetValue(binder.Name, out result))
                    return true;
                if (_entry.Table.Columns.TryGetValue(binder.Name, out var tag))
                {
                    result = Values.FromRow(null, Values.TypeOf(tag));
                    return true;
                }
                return false;
            }
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            lock (Store.Sync)
            {
                var columns = _entry.Table.Columns;
                // Realm fixes a class's properties by its schema and adds no column for an unknown
                // member name; this stub adds one.
                if (!columns.TryGetValue(binder.Name, out var tag))
                {
                    tag = Values.TagOf(value?.GetType() ?? typeof(string)) ?? "string";
                    columns[binder.Name] = tag;
                }
                var type = Values.TypeOf(tag);
                _entry.Values[binder.Name] = Values.ToRow(Values.FromRow(value, type), type);
                foreach (var obj in _entry.Instances)
                    ObjectSchema.Of(obj.GetType()).Write(obj, _entry.Values);
                return true;
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _entry.Table.Columns.Keys;
        }
    }
}
