using System;
using System.Collections.ObjectModel;

namespace VesselViewMobile.UI.Controls.Common
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>, IObservableCollectionEx
    {
        /// <summary>
        /// Explicit implementation forwarding to ObservableCollection.Move, which raises a Move
        /// notification carrying both indexes.
        /// </summary>
        void IObservableCollectionEx.Move(int oldIndex, int newIndex) => Move(oldIndex, newIndex);

        /// <summary>Adds an item to the collection at the specified index.</summary>
        /// <param name="index">The zero-based index where the item should be inserted.</param>
        /// <param name="item">The item to insert.</param>
        public void Add(int index, object item)
        {
            if (this.Items.IsReadOnly)
            {
                throw new NotSupportedException("NotSupported_ReadOnlyCollection");
            }

            // The cast throws if item is not a T; InsertItem raises the Add notification and
            // rejects an index outside 0..Count.
            this.InsertItem(index, (T)item);
        }
    }
}
