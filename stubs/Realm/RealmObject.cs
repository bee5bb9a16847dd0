// Stand-in for the Realm object database's RealmObject base class.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Realms
{
    /// <summary>
    /// What every stored class is; repositories take only such classes.
    /// </summary>
    public interface IRealmObject
    {
    }

    /// <summary>
    /// Base of every stored class. An object is unmanaged until it is added to a realm or read from
    /// one; a managed object keeps its realm in Realm and belongs to one stored row.
    /// </summary>
    public class RealmObject : IRealmObject, INotifyPropertyChanged
    {
        internal Realm _realm;
        internal Entry _entry;

        public Realm Realm
        {
            get { return _realm; }
        }

        public bool IsManaged
        {
            get { return _realm != null; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected internal void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Accessors used by hand-woven classes while managed: the values of the row live here.

        protected string GetStringValue(string propertyName)
        {
            return (string)GetValue(propertyName, typeof(string));
        }

        protected void SetStringValue(string propertyName, string value)
        {
            SetValue(propertyName, value);
        }

        protected void SetStringValueUnique(string propertyName, string value)
        {
            lock (Store.Sync)
            {
                if (_entry != null && _entry.Live.TryGetValue(propertyName, out var old) && (string)old != value)
                    throw new InvalidOperationException("Once set, the primary key " + propertyName + " cannot be changed.");
                SetValue(propertyName, value);
            }
        }

        protected bool GetBooleanValue(string propertyName)
        {
            return (bool)GetValue(propertyName, typeof(bool));
        }

        protected void SetBooleanValue(string propertyName, bool value)
        {
            SetValue(propertyName, value);
        }

        protected T GetRealmIntegerValue<T>(string propertyName)
        {
            return (T)GetValue(propertyName, typeof(T));
        }

        protected void SetRealmIntegerValue<T>(string propertyName, T value)
        {
            SetValue(propertyName, value);
        }

        private object GetValue(string propertyName, Type type)
        {
            lock (Store.Sync)
            {
                if (_entry == null)
                    throw new InvalidOperationException("This object is not managed.");
                _entry.Live.TryGetValue(propertyName, out var value);
                return Values.FromRow(value, type);
            }
        }

        private void SetValue(string propertyName, object value)
        {
            lock (Store.Sync)
            {
                if (_entry == null)
                    throw new InvalidOperationException("This object is not managed.");
                _entry.Live[propertyName] = value;
            }
        }

        /// <summary>Two managed objects of the same row are equal.</summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var other = obj as RealmObject;
            var entry = _entry;
            return other != null && entry != null && ReferenceEquals(entry, other._entry);
        }

        public override int GetHashCode()
        {
            var entry = _entry;
            return entry != null ? entry.GetHashCode() : base.GetHashCode();
        }
    }
}
