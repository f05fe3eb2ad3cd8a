/*
 * Two dictionary helpers: counting occurrences per key, and looking up a key with a fallback
 * value.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
	public static class DictionaryExtensions
	{
		public static void IncrementKey<K>(this IDictionary<K, long> dict, K key)
		{
			if (dict == null) throw new ArgumentNullException(nameof(dict));
			if (key == null) throw new ArgumentNullException(nameof(key));
			
			// A missing key starts at 1, so three calls on an empty dictionary leave 3.
			if (dict.TryGetValue(key, out var value)) dict[key] = value + 1;
			else dict[key] = 1;
		}

		public static bool TryGetValue<K, V>(this IDictionary<K, V> dictionary, K key, out V value, V defaultValue)
		{
			if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
			if (key == null) throw new ArgumentNullException(nameof(key));
			if (defaultValue == null) throw new ArgumentNullException(nameof(defaultValue));
			if (dictionary.TryGetValue(key, out value))
			{
				return true;
			}
			// Only a miss uses defaultValue; a found key returns its stored value even when that
			// value is null.
			value = defaultValue;
			return false;
		}
	}
}
