// Stand-in for Akavache's InMemoryBlobCache (the library is not served by the package registry).
// Keeps objects in memory until their expiry; the members are those NodeService and SelectiveSyncService call.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Akavache
{
    public class InMemoryBlobCache : IDisposable
    {
        private readonly Dictionary<string, (object Value, DateTime ExpiresAt)> _entries = new Dictionary<string, (object, DateTime)>();

        /// <summary>
        /// This stub completes at once with a finished Task, whereas Akavache's blob caches return
        /// IObservable results.
        /// </summary>
        public Task InsertObject<T>(string key, T value, TimeSpan expiry)
        {
            lock (_entries)
            {
                _entries[key] = (value, DateTime.UtcNow + expiry);
            }
            return Task.CompletedTask;
        }

        public Task<T> TryGetObject<T>(string key)
        {
            lock (_entries)
            {
                if (_entries.TryGetValue(key, out var entry) && entry.ExpiresAt > DateTime.UtcNow && entry.Value is T value)
                {
                    return Task.FromResult(value);
                }
                return Task.FromResult(default(T));
            }
        }

        public Task<T> GetObject<T>(Func<T, bool> predicate)
        {
            var now = DateTime.UtcNow;
            var live = new List<T>();
            lock (_entries)
            {
                foreach (var entry in _entries.Values)
                {
                    if (entry.ExpiresAt > now && entry.Value is T value)
                    {
                        live.Add(value);
                    }
                }
            }
            foreach (var value in live)
            {
                if (predicate(value))
                {
                    return Task.FromResult(value);
                }
            }
            return Task.FromResult(default(T));
        }

        public Task InvalidateObjects(List<string> keys)
        {
            lock (_entries)
            {
                foreach (var key in keys)
                {
                    _entries.Remove(key);
                }
            }
            return Task.CompletedTask;
        }

        public void InvalidateAll()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        /// <summary>
        /// In this stub, disposing only empties the cache, which stays usable afterwards;
        /// Akavache's InMemoryBlobCache fails later calls with ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            InvalidateAll();
        }
    }
}
