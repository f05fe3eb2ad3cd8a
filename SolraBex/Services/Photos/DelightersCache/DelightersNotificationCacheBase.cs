/*
 * Shared base for caches that keep one popup notification of type T in customer settings, together
 * with thumbnail files on disk for it. Subclasses supply the storage through Save, TryGet,
 * GetCachedThumbnailPaths and InnerPurge. Purge deletes the thumbnails first and clears the stored
 * notification only afterwards.
 */
namespace Amazon.CloudDrive.Services.Photos.DelightersCache
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Helpers;
    using JetBrains.Annotations;
    using PopupNotificationCenter;
    using Serilog;

    public abstract class DelightersNotificationCacheBase<T> : IDelightersNotificationCache<T> where T : INotification
    {
        private readonly IThumbnailService _thumbnailService;
        private readonly ILogger _logger;

        protected DelightersNotificationCacheBase(ICustomerSettings customerSettings, IThumbnailService thumbnailService, ILogger logger)
        {
            CustomerSettings = customerSettings;
            _thumbnailService = thumbnailService;
            _logger = logger;
        }

        protected ICustomerSettings CustomerSettings { get; }

        /// <summary>
        /// The order matters. The subclass path sequences are lazy iterators over the stored
        /// notification, so they must be enumerated by Count and DeleteThumbnails before InnerPurge
        /// clears that notification. Deletion runs on a thread-pool task wrapped in ObserveFaults,
        /// and the count deleted is logged against the count found.
        /// </summary>
        public async Task Purge()
        {
            var paths = GetCachedThumbnailPaths();
            var pathsCount = paths.Count();

            await (Task.Run(() =>
            {
                var numOfThumbnailsDeleted = _thumbnailService.DeleteThumbnails(paths);
                _logger.Information($"Number of thumbnails deleted {numOfThumbnailsDeleted} out of {pathsCount}");
            }).ObserveFaults().ConfigureAwait(false));

            InnerPurge();
        }

        public abstract void Save(T notification);

        public abstract bool TryGet([CanBeNull] out T notification);

        public abstract IEnumerable<string> GetCachedThumbnailPaths();

        protected abstract void InnerPurge();
    }
}
