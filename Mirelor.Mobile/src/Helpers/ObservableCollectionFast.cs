/*
 * An observable collection that can take many items in one step. It adds them to the inner list
 * without per-item events, then raises a single Reset notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Mirelor.Mobile.Helpers
{
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast() : base() { }

        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection) { }

        public ObservableCollectionFast(List<T> list) : base(list) { }

        /// <summary>
        /// Any number of items costs one CollectionChanged event, where Add would raise one per
        /// item.
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                // Writing to Items directly skips the base class's change events and reentrancy
                // check. Listeners learn of nothing until the notifications below.
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // Reset tells listeners to reload the whole list. It is raised even when the range is
            // empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The clear raises no event of its own. The Reset raised by AddRange covers both the
        /// removal and the new items.
        /// </summary>
        public void Reset(IEnumerable<T> range)
        {
            Items.Clear();
            AddRange(range);
        }
    }
}
