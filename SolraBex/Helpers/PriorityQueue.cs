/*
 * A binary min-heap stored in a list. Index 0 holds the item the comparer ranks lowest, and the
 * children of index i sit at 2i+1 and 2i+2. Enqueue appends an item and moves it up. Dequeue takes
 * the root, moves the last item into its place and moves that item down. Peek reads the root
 * without removing it. Enumeration returns the list's storage order, not priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    public class PriorityQueue<T> : IPriorityQueue<T>
    {
        private readonly IList<T> _queue;
        private readonly IComparer<T> _comparer;

        public PriorityQueue(IComparer<T> comparer)
        {
            _queue = new List<T>();
            _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        /// <summary>
        /// The items are inserted one at a time through Enqueue, so each one is moved up into place
        /// as it is added.
        /// </summary>
        public PriorityQueue(IEnumerable<T> items, IComparer<T> comparer)
            : this(comparer)
        {
            if (items == null) {
                throw new ArgumentNullException(nameof(items));
            }
            
            if (comparer == null) {
                throw new ArgumentNullException(nameof(comparer));
            }
            
            foreach (var item in items)
            {
                Enqueue(item);
            }
        }

        public void Enqueue(T item)
        {
            // Null items are rejected, so every stored item is non-null.
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }
            
            _queue.Add(item);
            ShiftUp();
        }

        public T Dequeue()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Cannot call dequeue on an empty queue");
            }

            var result = _queue[0];
            // With a single item, that item is copied over itself and then removed, which leaves
            // the list empty; ShiftDown then returns at once.
            _queue[0] = _queue[Count - 1]; //swap the first element with last
            _queue.RemoveAt(Count - 1);

            ShiftDown();
            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// An empty queue returns false and leaves item as its default value.
        /// </summary>
        public bool TryDequeue([CanBeNull] out T item)
        {
            item = default;
            if (Count == 0)
            {
                return false;
            }

            T result;
            item = result = Dequeue();
            return result != null;
        }
        
        [CanBeNull]
        public T Peek()
        {
            // An empty queue returns default instead of throwing; for a value type this cannot be
            // told apart from a stored default value.
            return Count == 0 ? default : _queue[0];
        }

        public int Count => _queue.Count;

        #region Indexer functions

        private static int IndexOfLeftChild(int index)
        {
            return index * 2 + 1;
        }

        private static int IndexOfRightChild(int index)
        {
            return index * 2 + 2;
        }
        
        private static int IndexOfParent(int index)
        {
            // Integer division truncates toward zero, so the parent of index 0 is 0 and not -1.
            return (index - 1) / 2;
        }

        #endregion

        #region Item accessor functions (using index)

        private T LeftItem(int index)
        {
            return _queue[IndexOfLeftChild(index)];
        }

        private T RightItem(int index)
        {
            return _queue[IndexOfRightChild(index)];
        }

        private  T ParentItem(int index)
        {
            return _queue[IndexOfParent(index)];
        }

        #endregion

        #region Shifting members

        private void Swap(int x, int y)
        {
            var tmp = _queue[x];
            _queue[x] = _queue[y];
            _queue[y] = tmp;
        }

        private void ShiftUp()
        {
            // The loop condition never fails, because the parent index is never negative. At the
            // root the item is compared with itself, so the comparer must return 0 or less there
            // for the loop to end. For example, an item added at index 5 is checked against 2,
            // then 0, and then 0 against itself.
            for (int index = Count - 1; IndexOfParent(index) >= 0; index = IndexOfParent(index))
            {
                var current = _queue[index];
                var parent = ParentItem(index);
                // The loop stops once the parent is less than or equal to the new item, so an item
                // equal to its parent stays where it is.
                if (_comparer.Compare(parent, current) <= 0)
                {
                    return;
                }

                Swap(index, IndexOfParent(index));
            }
        }

        private void ShiftDown()
        {
            if (Count == 0)
            {
                return;
            }

            var i = 0;
            while (IndexOfLeftChild(i) < Count)
            {
                var j = IndexOfLeftChild(i);
                // The smaller child is chosen; when the two children compare equal, the left child
                // is taken.
                if (IndexOfRightChild(i) < Count && _comparer.Compare(RightItem(i), LeftItem(i)) < 0)
                {
                    j = IndexOfRightChild(i);
                }
                // The loop stops only when the current item is strictly smaller than the chosen
                // child. For example, dequeuing from [1,3,2,5] moves 5 to the root, giving
                // [5,3,2]. The child 2 is smaller, so they swap to give [2,3,5]. Index 2 has no
                // children, so the loop ends.
                if (_comparer.Compare(_queue[i], _queue[j]) < 0)
                {
                    return;
                }

                Swap(i, j);
                i = j;
            }
        }
        #endregion

        #region IEnumerator members

        public IEnumerator<T> GetEnumerator()
        {
            return _queue.GetEnumerator() ?? throw new InvalidOperationException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator() ?? throw new InvalidOperationException();
        }

        #endregion
    }
}
