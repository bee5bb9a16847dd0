using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace VesselViewMobile.UI.Features.History
{
    /// <summary>
    /// Descending is the default everywhere, and both sorting and insertion rely on the items'
    /// CompareTo.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
                where T : IComparable
    {
        #region Methods

        /// <summary>
        /// Performs a standard sort using the default <see cref="IComparable" /> of the underlying type
        /// </summary>
        /// <param name="ascending">An optional value to determine if the sort should be ascending or descending. Default is descending, or 'false'</param>
        public void Sort(bool ascending = false)
        {
            if (Count <= 1) { return; } // already sorted
            // ToList is needed because Replace clears Items before reading the range, and a lazy
            // query over this would read an emptied collection.
            var sorted = ascending ? this.OrderBy(i => i).ToList() : this.OrderByDescending(i => i).ToList();
            Replace(sorted);
        }

        /// <summary>
        /// Uses a binary search to determine the proper index to insert the new value into the existing collection
        /// </summary>
        /// <param name="item">The item to insert</param>
        /// <param name="ascending">An optional value to determine if the sort should be ascending or descending</param>
        public void SortedInsert(T item, bool ascending = false)
        {
            // empty is easy
            if (Count == 0)
            {
                Add(item);
                return;
            }

            // higher than last item is easy
            if (ascending && this[Count - 1].CompareTo(item) <= 0 || !ascending && this[Count - 1].CompareTo(item) >= 0)
            {
                Add(item);
                return;
            }

            // lower than first item is easy
            if (ascending && this[0].CompareTo(item) >= 0 || !ascending && this[0].CompareTo(item) <= 0)
            {
                Insert(0, item);
                return;
            }

            // find where to put it
            var index = ascending ? Items.ToList().BinarySearch(item) : Items.ToList().BinarySearch(item, new ReverseComparer<T>());

            // we dont care if it finds an exact match or not, need to invert the binary complement to get an insert index
            if (index < 0) { index = ~index; }
            Insert(index, item);
        }

        /// <summary>
        /// Allows a range of items to be added to this <see cref="ObservableCollection{T}" />, raising a single reset notification
        /// </summary>
        /// <param name="range">The range to add</param>
        public void AddRange(IEnumerable<T> range)
        {
            // Writing to Items raises nothing per item. The three notifications below announce the
            // whole change at once.
            foreach (var item in range)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset is raised even when the range is empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Replace(IEnumerable<T> range)
        {
            // The Reset from AddRange covers this removal as well.
            Items.Clear();
            AddRange(range);
        }

        #endregion
    }

    public class ReverseComparer<T> : IComparer<T>
        where T : IComparable
    {
        public int Compare(T x, T y)
        {
            // Swapping the arguments reverses the natural order.
            return y.CompareTo(x);
        }
    }
}
