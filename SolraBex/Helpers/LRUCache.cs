/*
 * Caches up to a set number of key-value pairs and drops the least recently used pair when full. A
 * dictionary maps each key to its node in a linked list, which runs from oldest at the head to
 * newest at the tail. Reads and writes move a key to the tail, and eviction takes the head. Both
 * structures are changed together under one lock so they always hold the same keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// A least recently used cache. Enumerating this class is not thread safe.
	/// </summary>
	/// <typeparam name="K">The key type.</typeparam>
	/// <typeparam name="V">The value type.</typeparam>
	public class LRUCache<K, V> : ICache<K, V>
	{
		private readonly int _capacity;
		private readonly object _cacheLock = new object();
		private readonly IDictionary<K, LinkedListNode<KeyValuePair<K, V>>> _map =
			new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
		private readonly LinkedList<KeyValuePair<K, V>> _list = new LinkedList<KeyValuePair<K, V>>();

		public LRUCache(int capacity)
		{
			_capacity = capacity;
		}

		public V this[K key]
		{
			get
			{
				if (key == null)
				{
					throw new ArgumentNullException(nameof(key));
				}

				return Get(key);
			}

			set
			{
				if (key == null)
				{
					throw new ArgumentNullException(nameof(key));
				}

				Put(key, value);
			}
		}

		public V Get(K key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			V value;
			if (!TryGet(key, out value))
			{
				throw new KeyNotFoundException();
			}
			return value;
		}

		public bool TryGet(K key, [CanBeNull] out V value)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			lock (_cacheLock)
			{
				var exists = _map.TryGetValue(key, out var node);
				if (exists)
				{
					value = node.Value.Value;
					// Moving the hit node to the tail marks it as most recently used, so reading
					// an entry also protects it from eviction.
					_list.Remove(node);
					_list.AddLast(node);
				}
				else
				{
					value = default(V);
				}
				return exists;
			}
		}

		public void Put(K key, V val)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (val == null)
			{
				throw new ArgumentNullException(nameof(val));
			}

			lock (_cacheLock)
			{
				// Evicts only when a new key is added to a full cache; replacing an existing key
				// just moves it. For example, with capacity 2 holding A then B, putting C removes
				// A.
				if (!_map.ContainsKey(key) && _map.Count >= _capacity)
				{
					var firstItem = _list.First;
					_list.RemoveFirst();
					_map.Remove(firstItem.Value.Key);
				}

				// Removes any old node for this key so the new pair lands at the tail as the
				// newest.
				RemoveInternal(key);
				var keyValuePair = new KeyValuePair<K, V>(key, val);
				var item = new LinkedListNode<KeyValuePair<K, V>>(keyValuePair);
				_list.AddLast(item);
				_map[key] = item;
			}
		}

		public bool Remove(K key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			lock (_cacheLock)
			{
				return RemoveInternal(key);
			}
		}

		private bool RemoveInternal(K key)
		{
			var exists = _map.TryGetValue(key, out var node);
			if (exists)
			{
				_map.Remove(node.Value.Key);
				_list.Remove(node);
			}

			return exists;
		}

		public void Clear()
		{
			lock (_cacheLock)
			{
				_map.Clear();
				_list.Clear();
			}
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
		{
			// Yields entries from oldest to newest, outside the lock.
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
