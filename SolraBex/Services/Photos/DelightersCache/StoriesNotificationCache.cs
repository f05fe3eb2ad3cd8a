/*
 * Caches a single StoriesNotification in CustomerSettings.CachedStoriesNotification. Save replaces
 * any previous one, TryGet reads it back, and InnerPurge sets it to null. Its thumbnail paths are
 * those of the notification's StoryInfos, which lets the base Purge delete those files before the
 * entry is cleared.
 */
namespace Amazon.CloudDrive.Services.Photos.DelightersCache
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using PopupNotificationCenter.Story;
    using Serilog;

    public sealed class StoriesNotificationCache : DelightersNotificationCacheBase<StoriesNotification>
    {
        public StoriesNotificationCache(
            ICustomerSettings customerSettings,
            IThumbnailService thumbnailService,
            ILogger logger)
            : base(customerSettings, thumbnailService, logger)
        {
            // The base constructor has already stored these arguments. These checks still throw
            // before the instance can be used.
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (thumbnailService == null) throw new ArgumentNullException(nameof(thumbnailService));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
        }

        public override void Save(StoriesNotification notification)
        {
            if (notification == null) throw new ArgumentNullException(nameof(notification));

            CustomerSettings.CachedStoriesNotification = notification;
        }

        /// <summary>
        /// Returns false when nothing is cached, including after a purge, and notification is then
        /// null.
        /// </summary>
        public override bool TryGet([CanBeNull] out StoriesNotification notification)
        {
            notification = CustomerSettings.CachedStoriesNotification;
            return notification != null;
        }

        /// <summary>
        /// Lazy iterator that reads the setting when enumerated, not when called. It yields nothing
        /// if no notification is cached or if its StoryInfos is null.
        /// </summary>
        public override IEnumerable<string> GetCachedThumbnailPaths()
        {
            var storyInfos = CustomerSettings.CachedStoriesNotification?.StoryInfos;
            if (storyInfos == null) yield break;

            foreach (var storyInfo in storyInfos) yield return storyInfo.ThumbnailPath;
        }

        protected override void InnerPurge()
        {
            CustomerSettings.CachedStoriesNotification = null;
        }
    }
}
