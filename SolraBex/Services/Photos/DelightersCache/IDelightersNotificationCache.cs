using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.PopupNotificationCenter;

namespace Amazon.CloudDrive.Services.Photos.DelightersCache
{
    /// <summary>
    /// TryGet hands back a single item, so the cache holds one notification of type T; T must
    /// implement INotification.
    /// </summary>
    public interface IDelightersNotificationCache<T> where T : INotification
    {
        /// <summary>
        /// Saves the notification to cache.
        /// </summary>
        void Save(T notification);

        /// <summary>
        /// Deletes the whole cache.
        /// </summary>
        Task Purge();

        /// <summary>
        /// Recovers the <see cref="T"/> from cache.
        /// </summary>
        /// <returns>True wether succeeded, false otherwise.</returns>
        bool TryGet(out T notification);

        /// <summary>
        /// Gets all cached thumbnails path.
        /// </summary>
        IEnumerable<string> GetCachedThumbnailPaths();
    }
}
