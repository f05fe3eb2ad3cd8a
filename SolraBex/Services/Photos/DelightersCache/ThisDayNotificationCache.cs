/*
 * Caches a single ThisDayNotification in CustomerSettings.CachedThisDayNotification. Save
 * overwrites, TryGet reads it back, and InnerPurge nulls it. Its thumbnail paths come from the
 * notification's ThisDayInfo photo metadata, so the base Purge can remove those files first.
 */
namespace Amazon.CloudDrive.Services.Photos.DelightersCache
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using PopupNotificationCenter.ThisDay;
    using Serilog;

    public sealed class ThisDayNotificationCache : DelightersNotificationCacheBase<ThisDayNotification>
    {
        public ThisDayNotificationCache(ICustomerSettings customerSettings, IThumbnailService thumbnailService, ILogger logger)
            : base(customerSettings, thumbnailService, logger)
        {
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (thumbnailService == null) throw new ArgumentNullException(nameof(thumbnailService));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Rejects null, so clearing the cache happens only through InnerPurge.
        /// </summary>
        public override void Save(ThisDayNotification notification)
        {
            if (notification == null) throw new ArgumentNullException(nameof(notification));

            CustomerSettings.CachedThisDayNotification = notification;
        }

        public override bool TryGet([CanBeNull] out ThisDayNotification notification)
        {
            notification = CustomerSettings.CachedThisDayNotification;
            return notification != null;
        }

        /// <summary>
        /// Lazy iterator evaluated at enumeration time. A missing notification, a missing
        /// ThisDayInfo or a null PhotoMetadatas list each yields an empty sequence.
        /// </summary>
        public override IEnumerable<string> GetCachedThumbnailPaths()
        {
            var metadatas = CustomerSettings.CachedThisDayNotification?.ThisDayInfo?.PhotoMetadatas;
            if (metadatas == null) yield break;

            foreach (var metadata in metadatas) yield return metadata.ThumbnailPath;
        }

        protected override void InnerPurge()
        {
            CustomerSettings.CachedThisDayNotification = null;
        }
    }
}
