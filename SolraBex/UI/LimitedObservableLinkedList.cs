/*
 * A fixed-size deque based on ObservableLinkedList that evicts from the opposite end when full:
 * AddFirst drops the last item and AddLast drops the first. The eviction always raises its own
 * Remove notification, even when the add itself is suppressed.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.UI
{
    public class LimitedObservableLinkedList<T> : ObservableLinkedList<T>
    {
        private readonly int _maxCapacity;

        public LimitedObservableLinkedList(int maxCapacity, IEnumerable<T> items)
            : this(maxCapacity)
        {
            // AddRangeLast calls the overridden AddLast for each item, so extra initial items
            // evict the earliest ones. For example, capacity 2 with items 1, 2, 3 leaves 2, 3.
            AddRangeLast(items ?? throw new ArgumentNullException(nameof(items)));
        }

        public LimitedObservableLinkedList(int maxCapacity)
        {
            _maxCapacity = maxCapacity;
        }

        public override void AddFirst(T item, bool suppressNotification = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Eviction runs before the insert. For example, with capacity 3 holding a, b, c,
            // AddFirst(x) removes c and leaves x, a, b.
            EnforceCapacityCheck(() => RemoveLast(suppressNotification: false));
            base.AddFirst(item, suppressNotification);
        }

        public override void AddLast(T item, bool suppressNotification = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            EnforceCapacityCheck(() => RemoveFirst(suppressNotification: false));
            base.AddLast(item, suppressNotification);
        }

        private void EnforceCapacityCheck(Action onCapacityReached)
        {
            // One item is evicted only when Count equals the capacity exactly. This keeps the size
            // at the capacity when the list starts at or below it.
            if (this.List.Count == _maxCapacity)
            {
                onCapacityReached();
            }
        }
    }
}
