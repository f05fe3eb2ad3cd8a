/*
 * Wraps a LinkedList<T> as a double-ended collection that raises CollectionChanged after changes.
 * Single adds raise Reset and single removals raise Remove with the removed item, unless
 * suppressed. Range operations suppress the per-item events and raise one Reset at the end.
 * Subclasses reach the inner list through the protected List property and can override AddFirst
 * and AddLast, which the range methods call. Enumeration runs directly over the inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    // AKA ObservableDeque
    public class ObservableLinkedList<T> : INotifyCollectionChanged, IEnumerable<T>
    {
        /// <summary>
        /// Copies the sequence in order without raising an event, since no handler can be attached
        /// yet.
        /// </summary>
        public ObservableLinkedList(IEnumerable<T> items)
        {
            this.List = new LinkedList<T>(items ?? throw new ArgumentNullException(nameof(items)));
        }

        public ObservableLinkedList()
        {
            this.List = new LinkedList<T>();
        }

        /// <summary>
        /// Replacing the list through this setter raises no notification.
        /// </summary>
        protected LinkedList<T> List { get; set; }

        public virtual void AddLast(T item, bool suppressNotification = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.List.AddLast(item);
            if (!suppressNotification)
            {
                OnCollectionChanged();
            }
        }

        /// <summary>
        /// Raises one Reset after all items, even when items is empty. Because AddLast is virtual,
        /// subclass rules such as eviction apply to each item.
        /// </summary>
        public void AddRangeLast(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var item in items)
            {
                this.AddLast(item, suppressNotification: true);
            }

            OnCollectionChanged();
        }

        public virtual void AddFirst(T item, bool suppressNotification = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.List.AddFirst(item);
            if (!suppressNotification)
            {
                OnCollectionChanged();
            }
        }

        /// <summary>
        /// Each item is pushed to the front, so the sequence ends up reversed. For example, adding
        /// 1, 2, 3 to x gives 3, 2, 1, x.
        /// </summary>
        public void AddRangeFirst(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var item in items)
            {
                this.AddFirst(item, suppressNotification: true);
            }

            OnCollectionChanged();
        }

        /// <summary>
        /// On an empty list this does nothing and raises no event. Otherwise the first item is read
        /// before removal so the Remove event can carry it.
        /// </summary>
        public void RemoveFirst(bool suppressNotification = false)
        {
            if (!this.List.Any())
            {
                return;
            }

            var removedItem = this.List.First();
            this.List.RemoveFirst();

            if (!suppressNotification)
            {
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem);
            }
        }

        /// <summary>
        /// Mirrors RemoveFirst for the tail: it does nothing when empty, and the Remove event
        /// carries the former last item.
        /// </summary>
        public void RemoveLast(bool suppressNotification = false)
        {
            if (!this.List.Any())
            {
                return;
            }

            var removedItem = this.List.Last();
            this.List.RemoveLast();

            if (!suppressNotification)
            {
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem);
            }
        }

        /// <summary>
        /// LinkedList.Remove deletes the first node equal to item, searching from the head.
        /// </summary>
        public void Remove(T item, bool suppressNotification = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!this.List.Any())
            {
                return;
            }

            this.List.Remove(item); // No guarantee this is _last_ item.
            if (!suppressNotification)
            {
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item);
            }
        }

        /// <summary>
        /// Returns with no event when the list is already empty. Otherwise items are removed one by
        /// one and a single Reset is raised.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (!this.List.Any())
            {
                return;
            }

            foreach (var item in items)
            {
                Remove(item, suppressNotification: true);
            }

            OnCollectionChanged();
        }

        /// <summary>
        /// Raises Reset even if the list was already empty.
        /// </summary>
        public void Clear()
        {
            this.List.Clear();
            OnCollectionChanged();
        }

        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        [CanBeNull]
        public LinkedListNode<T> First => this.List.First;

        [CanBeNull]
        public LinkedListNode<T> Last => this.List.Last;

        public int Count => this.List.Count;


        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Reset tells listeners to re-read the whole collection. It is used for every add and
        /// every bulk change.
        /// </summary>
        protected void OnCollectionChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Used only for single removals, passing the one removed item.
        /// </summary>
        protected void OnCollectionChanged(NotifyCollectionChangedAction ev, object changedItems)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(ev, changedItems));
        }


        /// <summary>
        /// Yields the inner list's enumerator, so changing the list while enumerating makes the
        /// enumerator throw.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }
        /// <summary>
        /// The non-generic form goes through the generic enumerator above.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator() ?? throw new InvalidOperationException($"{nameof(GetEnumerator)} returned null.");
        }
    }
}
