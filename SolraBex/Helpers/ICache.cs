/*
 * Key-value cache contract that can also be enumerated as key-value pairs.
 */
namespace Amazon.CloudDrive.Helpers {
    using System.Collections.Generic;
    using JetBrains.Annotations;

    public interface ICache<K, V> : IEnumerable<KeyValuePair<K, V>> {
        V this[K key] { get; set; }

        V Get(K key);

        /// <summary>
        /// The out value may be null, so check the result.
        /// </summary>
        bool TryGet(K key, [CanBeNull] out V value);

        void Put(K key, V value);

        bool Remove(K key);

        void Clear();
    }
}
