using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace VesselViewMobile.UI.Features.Performance
{
    /// <summary>
    /// An ObservableCollection that also reports a property change of any item it holds, as a
    /// single-item Replace carrying the property's name (CollectionItemPropertyChangedEventArgs).
    /// </summary>
    public class PropertyWatchingObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public PropertyWatchingObservableCollection()
        {
        }

        public PropertyWatchingObservableCollection(IEnumerable<T> items) : base(items)
        {
            foreach (var item in this)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            this[index].PropertyChanged -= OnItemPropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= OnItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (T)sender;
            // The item stays where it is: old and new item are the same object at the same index.
            OnCollectionChanged(new CollectionItemPropertyChangedEventArgs(item, IndexOf(item), e.PropertyName));
        }
    }

    /// <summary>
    /// A Replace of one item by itself, raised because PropertyName of that item changed.
    /// </summary>
    public class CollectionItemPropertyChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        public string PropertyName { get; private set; }

        public CollectionItemPropertyChangedEventArgs(object item, int index, string propertyName)
            : base(NotifyCollectionChangedAction.Replace, item, item, index)
        {
            PropertyName = propertyName;
        }
    }
}
