using System.Collections;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Keeps the most recent MaximumCount items; adding past that drops the oldest. Enumerates
    /// from oldest to newest.
    /// </summary>
    public class LimitList<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();

        public LimitList(int maximumCount)
        {
            MaximumCount = maximumCount;
        }

        public int MaximumCount { get; }

        public int Count => _items.Count;

        public void Add(T item)
        {
            _items.AddLast(item);
            while (_items.Count > MaximumCount && _items.Count > 0)
            {
                _items.RemoveFirst();
            }
        }

        /// <summary>
        /// Removes and returns the newest item.
        /// </summary>
        public T Pop()
        {
            var last = _items.Last.Value;
            _items.RemoveLast();
            return last;
        }

        public void Clear() => _items.Clear();

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
