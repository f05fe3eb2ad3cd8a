/*
 * Adds bulk operations to ObservableCollection. Each one edits the protected Items list directly,
 * which raises no per-item events, and then raises one Reset together with Count and Item[]
 * property changes. AddRange appends and Sort reorders by a key. Filter builds a new collection
 * from the matching items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// An ObservableCollection that adds or reorders many items with a single Reset notification.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public RangeObservableCollection()
        {
        }

        public RangeObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        public virtual void AddRange(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            CheckReentrancy();
            // The input is copied first, so a sequence that reads this same collection is fully
            // enumerated before Items changes.
            foreach (var item in items.ToList())
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        public void Sort<TKey>(Func<T, TKey> keySelector)
        {
            // OrderBy is stable, so items with equal keys keep their relative order. The sorted
            // copy is taken before Items is cleared.
            var sorted = Items.OrderBy(keySelector).ToList();
            CheckReentrancy();
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        public static RangeObservableCollection<T> Filter(IEnumerable<T> items, Func<T, bool> predicate)
        {
            return new RangeObservableCollection<T>(items.Where(predicate));
        }

        protected void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            // Item[] is the indexer's property name, so bindings to indexed items refresh.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
