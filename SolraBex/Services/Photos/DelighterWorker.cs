/*
 * A background worker that builds "this day" photo notifications once a day, and story
 * notifications on request, from the photos service, downloading a smart-cropped cover thumbnail
 * for each entry. Both kinds are kept in caches and served from there while unexpired and while
 * every cached thumbnail still passes the validity check; otherwise the cache is purged and
 * rebuilt from the web. RunLoop sleeps on an event, waking at a polling interval, until the
 * scheduled publish time passes, then loads this-day data, publishes it and moves the schedule one
 * day ahead. A subscription to read events clears the IsNew flag on the cached this-day
 * notification, so a later load from cache publishes no text popup.
 */
using System;
using Serilog;
using Serilog.Events;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.Photos.DelightersCache;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;

namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// Runs its work through the base RunLoopWorker loop and reports crashes and restarts under the
    /// ThisDay health metrics.
    /// </summary>
    public class DelighterWorker : Workers.RunLoopWorker, IDelighterService, IDisposable
    {
        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ThisDay;
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ThisDay;
        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Story covers are requested at 550 wide and shown at the display width; "550_400" goes
        /// into each story thumbnail file name.
        /// </summary>
        private const int StoryThumbnailViewBoxWidth = 550, StoryThumbnailViewBoxHeight = 400;
        private const double ThumbnailWidthRatio = 16, ThumbnailResolution = 2, ThumbnailHeightRatio = 9, ThumbnailPixels = 25,
            ThumbnailDownloadWidth = 800, ThumbnailDownloadHeight = 450;
        /// <summary>
        /// Half the 800x450 this-day download size, keeping the same 16:9 shape (800/2 = 400, 450/2
        /// = 225).
        /// </summary>
        public const double ThumbnailDisplayWidth = 400, ThumbnailDisplayHeight = 225;
        private static readonly string StoryViewBoxPathSafe = $"{StoryThumbnailViewBoxWidth}_{StoryThumbnailViewBoxHeight}";
        private static readonly string ThumbnailViewBoxPathSafe = $"{ThumbnailDownloadWidth}_{ThumbnailDownloadHeight}";

        private readonly IPhotosService _photosService;
        private readonly IDelightersNotificationCache<ThisDayNotification> _thisDayCache;
        private readonly IDelightersNotificationCache<StoriesNotification> _storiesCache;
        private readonly IPopupNotificationCenter _popupNotificationCenter;
        private readonly IThumbnailService _thumbnailService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IClock _clock;
        /// <summary>
        /// Set only by the cancellation registration in RunLoop, so a wait there ends early when
        /// the worker is cancelled.
        /// </summary>
        private readonly AutoResetEvent _event;
        /// <summary>
        /// Next time a this-day load is due; it starts on today's date at 08:00 plus a random 0 to
        /// 7199 seconds and moves one day ahead after each completed load.
        /// </summary>
        private DateTimeOffset _nextPublish;
        private readonly IDisposable _readSubscription;

        /// <summary>
        /// Cache hit: publishes and returns the cached stories. Miss: returns null on a failed or
        /// empty response, otherwise builds, publishes and caches a new notification that expires
        /// after the configured number of seconds.
        /// </summary>
        [CanBeNull]
        public async Task<StoriesNotification> GetStoriesNotification()
        {
            if (_storiesCache.TryGet(out StoriesNotification storiesNotification))
            {
                // A single missing or invalid cover thumbnail is enough to discard the whole
                // cached entry and refetch every story.
                if (storiesNotification.Expiration > DateTimeOffset.Now
                    && storiesNotification.StoryInfos.All(storyInfo => _thumbnailService.IsThumbnailValid(storyInfo.ThumbnailPath)))
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.ThisDayWorker.SourceCache, Pivots.Delighter.Stories, 1, level: LogEventLevel.Information);
                    _popupNotificationCenter.Publish(storiesNotification);
                    return storiesNotification;
                }

                // Purged before refetching, so a failed web call leaves no stale entry to be
                // served next time.
                _storiesCache.Purge();
            }

            AmazonHttpResponse<GetStoriesResponse> response = await _photosService.GetStories().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return null;

            if (response.Data?.Stories == null || !response.Data.Stories.Any())
            {
                App.AddHealthMetricWithPivot(HealthMetrics.ThisDayWorker.EmptyCollection, Pivots.Delighter.Stories, 1, level: LogEventLevel.Information);
                return null;
            }

            List<StoryInfo> storyInfos = new List<StoryInfo>();
            foreach (var storyResponse in response.Data.Stories)
            {
                // Stories sharing a cover photo map to the same file, so a thumbnail downloaded
                // for one is reused by the next.
                string thumbnailPath = Path.Combine(Constants.ThumbnailPath, $"{storyResponse.CoverPhoto}_{StoryViewBoxPathSafe}.jpeg");
                try
                {
                    if (!_thumbnailService.IsThumbnailValid(thumbnailPath))
                        await _thumbnailService.GetSmartCroppedThumbnail(storyResponse.CoverPhoto, storyResponse.OwnerId, StoryThumbnailViewBoxWidth,
                                                                            ThumbnailDisplayWidth, thumbnailPath).ConfigureAwait(false);

                    storyInfos.Add(new StoryInfo(storyResponse.EndDate.Month, storyResponse.EndDate.Year, storyResponse.Name, storyResponse.Id,
                                                    thumbnailPath, storyResponse.ActivationDate, storyResponse.Subtitle));
                }
                catch (Exception e)
                {
                    Logger.Error(e, $"Failed to download thumbnail for story cover-photo {storyResponse.CoverPhoto}");
                }
            }

            storiesNotification = new StoriesNotification(storyInfos, DateTimeOffset.Now.AddSeconds(AppSettings.ExpireStoriesNotificationCacheInSeconds));
            _popupNotificationCenter.Publish(storiesNotification);
            _storiesCache.Save(storiesNotification);

            App.AddHealthMetricWithPivot(HealthMetrics.ThisDayWorker.SourceWeb, Pivots.Delighter.Stories, 1, level: LogEventLevel.Information);
            return storiesNotification;
        }

        /// <summary>
        /// Raises the short text popup only while the notification is flagged new, then always
        /// publishes the full notification.
        /// </summary>
        private async Task LoadThisDay()
        {
            ThisDayNotification thisNotification = await GetThisDayNotification().ConfigureAwait(false);
            if (thisNotification != null)
            {
                if (thisNotification.IsNew)
                {
                    _popupNotificationCenter.Publish(ThisDayTextNotification.From(thisNotification));
                    App.AddBusinessMetric(BusinessMetrics.ThisDay, 1, "NewPopupNotification");
                }
                _popupNotificationCenter.Publish(thisNotification);
            }
        }

        /// <summary>
        /// The non-short-circuit &amp; runs the thumbnail check even when the ids are missing; the
        /// entry passes only with a valid thumbnail and non-null PhotoCollection and OwnerId.
        /// </summary>
        private bool VerifyThisDayCache(PhotoNodeMetadata metadata)
        {
            bool thumbnailValid = _thumbnailService.IsThumbnailValid(metadata.ThumbnailPath);
            bool ownerIdValid = metadata.PhotoCollection != null && metadata.OwnerId != null;
            return thumbnailValid & ownerIdValid;
        }

        /// <summary>
        /// Unlike stories, a cache hit here is returned without being published; LoadThisDay does
        /// the publishing. A fresh result expires at the next local midnight, and null is returned
        /// when no collection yields metadata.
        /// </summary>
        [CanBeNull]
        public async Task<ThisDayNotification> GetThisDayNotification()
        {
            if (_thisDayCache.TryGet(out ThisDayNotification thisDayNotification))
            {
                if (thisDayNotification.Expiration > DateTimeOffset.Now
                    && thisDayNotification.ThisDayInfo.PhotoMetadatas.All(metadata => VerifyThisDayCache(metadata)))
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.ThisDayWorker.SourceCache, Pivots.Delighter.ThisDay, 1, level: LogEventLevel.Information);
                    return thisDayNotification;
                }

                _thisDayCache.Purge();
            }

            // Each collection's thumbnail task starts as soon as its page arrives, so downloads
            // overlap with fetching later pages.
            List<Task<PhotoNodeMetadata>> thumbnailMetadataTasks = new List<Task<PhotoNodeMetadata>>();

            // Extreme starting values make the first collection set both bounds; e.g. years 2019,
            // 2015, 2021 give start 2015 and end 2021.
            int startYear = Int32.MaxValue;
            int endYear = Int32.MinValue;
            string nextToken = null;

            // Each page after the first is asked for with the token of the page before. A failed
            // response clears the token and ends the loop with what the earlier pages gave.
            do
            {
                var thisDayCollectionResponse = await _photosService.GetThisDayCollection(nextToken).ConfigureAwait(false);
                nextToken = null;

                if (thisDayCollectionResponse.IsSuccessStatusCode)
                {
                    nextToken = thisDayCollectionResponse.Data.NextToken;

                    foreach (var collection in thisDayCollectionResponse.Data.Collections)
                    {
                        if (collection.Year < startYear) startYear = (int)collection.Year;
                        if (collection.Year > endYear) endYear = (int)collection.Year;

                        thumbnailMetadataTasks.Add(GetThisDayThumbnailAsync(collection));
                    }
                }
            } while (nextToken != null);

            // Awaits all tasks together; each wrapped result reports success or its exception, so
            // one failed year drops only that year's entry.
            var wrappedResults = await thumbnailMetadataTasks.WrapWhenAll().ConfigureAwait(false);

            var photoNodeMetadatas = new List<PhotoNodeMetadata>();

            foreach (var result in wrappedResults)
            {
                if (result.IsSuccess)
                {
                    photoNodeMetadatas.Add(result.TaskResult);
                }
                else
                {
                    App.Logger.Error(result.Exception, "Thumbnail download failed");
                }
            }

            // Also covers the case where no collection came back, so the extreme start and end
            // years are never stored.
            if (photoNodeMetadatas.Count == 0)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.ThisDayWorker.EmptyCollection, Pivots.Delighter.ThisDay, 1, level: LogEventLevel.Information);
                return null;
            }

            // Newest year first, e.g. 2015, 2021, 2019 become 2021, 2019, 2015.
            photoNodeMetadatas.Sort((m1, m2) => m2.Year.CompareTo(m1.Year));

            DateTimeOffset now = DateTimeOffset.Now;
            // Adds a day and subtracts the time of day; at 14:30 on the 5th this gives 00:00 on
            // the 6th.
            DateTimeOffset toNextMidnight = now.AddDays(1) - now.TimeOfDay;
            thisDayNotification = new ThisDayNotification(new ThisDayInfo(now.Day, now.Month, startYear, endYear, photoNodeMetadatas), toNextMidnight);
            _thisDayCache.Save(thisDayNotification);

            App.AddHealthMetricWithPivot(HealthMetrics.ThisDayWorker.SourceWeb, Pivots.Delighter.ThisDay, 1, level: LogEventLevel.Information);
            return thisDayNotification;
        }

        /// <summary>
        /// Any exception from the download or the node lookup faults the returned task and is
        /// handled by the caller's wrapped results.
        /// </summary>
        private async Task<PhotoNodeMetadata> GetThisDayThumbnailAsync(PhotoCollectionResponse collection)
        {
            // Named from the cover photo and "800_450", so each cover is downloaded at most once
            // while the file stays valid.
            string thumbnailPath = Path.Combine(Constants.ThisDayThumbnailPath, $"{collection.CoverPhoto}_{ThumbnailViewBoxPathSafe}.jpeg");

            if (!_thumbnailService.IsThumbnailValid(thumbnailPath))
                await _thumbnailService.GetSmartCroppedThumbnail(collection.CoverPhoto, collection.OwnerId, ThumbnailDownloadWidth,
                                                                    ThumbnailDownloadHeight, thumbnailPath).ConfigureAwait(false);

            var photoCollection = await GetCollectionNodeIds(collection).ConfigureAwait(false);

            return new PhotoNodeMetadata((int)collection.Year, thumbnailPath, photoCollection, collection.OwnerId, (int)collection.TotalCount);
        }

        /// <summary>
        /// Fetches one batch from offset 0, capped at the configured batch size, for the
        /// collection's owner and year on today's month and day.
        /// </summary>
        private async Task<List<ThisDayPhotoInfo>> GetCollectionNodeIds(PhotoCollectionResponse collection)
        {
            List<ThisDayPhotoInfo> photoCollection = new List<ThisDayPhotoInfo>();

            var nextBatchResponse = await _photosService.GetThisDayContent(
                collection.OwnerId, _clock.Now.Month, _clock.Now.Day, (int)collection.Year, 0,
                AppSettings.ThisDayPhotoMaxNodeIdsPerBatch).ConfigureAwait(false);

            // A failed call or missing nodes gives an empty list rather than null, which still
            // passes the PhotoCollection null check in VerifyThisDayCache.
            if (!nextBatchResponse.IsSuccessStatusCode || nextBatchResponse.Data?.Collection?.Nodes == null) return photoCollection;

            foreach (var node in nextBatchResponse.Data.Collection.Nodes)
            {
                photoCollection.Add(new ThisDayPhotoInfo(node.NodeId, (int)collection.Year, ""));
            }
            return photoCollection;
        }

        /// <summary>
        /// Called from the read-event subscription; it writes back to the cache only when the flag
        /// actually changes.
        /// </summary>
        private void MarkThisDayNotificationRead()
        {
            if (_thisDayCache.TryGet(out ThisDayNotification notification) && notification.IsNew)
            {
                notification.IsNew = false;
                _thisDayCache.Save(notification);
            }
        }

        /// <summary>
        /// All eleven dependencies are required; appSettings, timer and logger also go to the base
        /// worker.
        /// </summary>
        public DelighterWorker(IAppSettings appSettings,
                               TickTockTimer timer,
                               ILogger logger,
                               IPhotosService photosService,
                               IDelightersNotificationCache<ThisDayNotification> thisDayCache,
                               IDelightersNotificationCache<StoriesNotification> storiesCache,
                               IPopupNotificationCenter popupNotificationCenter,
                               IThumbnailService thumbnailService,
                               ICloudDriveDatabase cloudDriveDatabase,
                               IObservable<ICloudDriveEvent> cloudDriveEvents,
                               IClock clock) : base(appSettings, timer, logger)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (photosService == null) throw new ArgumentNullException(nameof(photosService));
            if (thisDayCache == null) throw new ArgumentNullException(nameof(thisDayCache));
            if (storiesCache == null) throw new ArgumentNullException(nameof(storiesCache));
            if (popupNotificationCenter == null) throw new ArgumentNullException(nameof(popupNotificationCenter));
            if (thumbnailService == null) throw new ArgumentNullException(nameof(thumbnailService));
            if (cloudDriveDatabase == null) throw new ArgumentNullException(nameof(cloudDriveDatabase));
            if (cloudDriveEvents == null) throw new ArgumentNullException(nameof(cloudDriveEvents));
            if (clock == null) throw new ArgumentNullException(nameof(clock));

            _photosService = photosService;
            _thisDayCache = thisDayCache;
            _storiesCache = storiesCache;
            _popupNotificationCenter = popupNotificationCenter;
            _thumbnailService = thumbnailService;
            _cloudDriveDatabase = cloudDriveDatabase;
            _clock = clock;
            _event = new AutoResetEvent(false);

            Random generator = new Random();
            // Spreads the first load over 08:00 to just before 10:00 local time; a worker started
            // after that point loads on its first pass.
            _nextPublish = DateTimeOffset.Now.Date + TimeSpan.FromHours(8) + TimeSpan.FromSeconds(generator.Next(7200));

            // Any PopupNotificationReadEvent marks the cached this-day notification as read.
            _readSubscription = cloudDriveEvents.OfType<PopupNotificationReadEvent>()
                .Subscribe(_ => MarkThisDayNotificationRead());
        }

        /// <summary>
        /// While the publish time is still ahead, it blocks the thread for up to the polling
        /// interval and rechecks; the using scope removes the cancellation registration when the
        /// loop ends.
        /// </summary>
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (DateTimeOffset.Now < _nextPublish)
                    {
                        _event.WaitOne(TimeSpan.FromMinutes(AppSettings.DelighterPollingIntervalInMinutes));
                    }
                    else
                    {
                        await RunLoopTask(cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// The schedule advances from the previous slot, not from now, keeping the same time of
        /// day; if several days were missed, the loop runs one load per missed day until it is
        /// ahead again. A throwing load leaves the schedule unchanged.
        /// </summary>
        public async Task RunLoopTask(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            await LoadThisDay().ConfigureAwait(false);
            _nextPublish = _nextPublish.AddDays(1);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the wait event, the injected popup notification center and the read-event
        /// subscription.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _event.Dispose();
                _popupNotificationCenter.Dispose();
                _readSubscription.Dispose();
            }
        }
    }
}
