/*
 * Keeps a RangeObservableCollection in comparer order. Add and Insert end in InsertItem, which
 * ignores the requested index and binary-searches a place after any equal items. SetItem removes
 * the old item and reinserts the new one, so the new value may land at another index. AddRange
 * merges the new items and re-sorts everything, and ClearAndAddRange replaces the contents; each
 * raises one Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// A RangeObservableCollection that keeps its items ordered by a comparer: every added or
    /// inserted item goes to its sorted place (after equal items).
    /// </summary>
    public class SortedObservableCollection<T> : RangeObservableCollection<T>
    {
        private readonly IComparer<T> _comparer;

        public SortedObservableCollection(IComparer<T> comparer)
        {
            _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        public SortedObservableCollection(Comparison<T> comparison) : this(Comparer<T>.Create(comparison))
        {
        }

        public override void AddRange(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            // Existing items come first in the concatenation and OrderBy is stable, so an added
            // item sorts after equal items already present, as it would through InsertItem.
            var all = Items.Concat(items).ToList();
            CheckReentrancy();
            Items.Clear();
            foreach (var item in all.OrderBy(x => x, _comparer))
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        public void ClearAndAddRange(IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            var sorted = items.OrderBy(x => x, _comparer).ToList();
            CheckReentrancy();
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(FindIndex(item), item);
        }

        protected override void SetItem(int index, T item)
        {
            // Each call raises its own event, so listeners see a replace as a Remove followed by
            // an Add.
            RemoveItem(index);
            InsertItem(index, item);
        }

        private int FindIndex(T item)
        {
            int low = 0, high = Items.Count;
            while (low < high)
            {
                var mid = (low + high) / 2;
                // Equal items move low forward, so the result is the first index holding a greater
                // item. For example, with items 1,2,2,5 and a new 2: mid 2 holds 2, so low becomes
                // 3; mid 3 holds 5, so high becomes 3; the result is 3.
                if (_comparer.Compare(Items[mid], item) <= 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            return low;
        }
    }
}
