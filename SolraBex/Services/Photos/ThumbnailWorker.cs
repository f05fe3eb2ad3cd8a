using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Constants = Amazon.CloudDrive.Constants;

namespace Amazon.CloudDrive.Services.Photos
{
    public class ThumbnailWorker : IThumbnailService, IWorker
    {
        private const string ThumbnailClipFit = "clip";

        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly IEventService _eventService;
        private readonly IPhotosService _photosService;
        private readonly HashSet<string> _pathsForDeletion;
        private readonly TickTockTimer _timer;
        private readonly IAppSettings _appSettings;
        private readonly IFileSystemWalker _fileSystemWalker;
        private readonly ILogger _logger;

        private IDisposable _timerSubscription;
        private IDisposable _thisDayTimerSubscription;

        public ThumbnailWorker([NotNull] ICloudDriveDatabase cloudDriveDatabase, [NotNull] IFileSystem fileSystem,
                               [NotNull] ICloudDriveService cloudDriveService, [NotNull] IPhotosService photosService,
                               [NotNull] IEventService eventService, [NotNull] IAppSettings appSettings, [NotNull] IFileSystemWalker fileSystemWalker,
                               [NotNull] ILogger logger, [NotNull] TickTockTimer timer)
        {
            if (cloudDriveDatabase == null) throw new ArgumentNullException(nameof(cloudDriveDatabase), "[NullGuard] cloudDriveDatabase is null.");
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem), "[NullGuard] fileSystem is null.");
            if (cloudDriveService == null) throw new ArgumentNullException(nameof(cloudDriveService), "[NullGuard] cloudDriveService is null.");
            if (photosService == null) throw new ArgumentNullException(nameof(photosService), "[NullGuard] photosService is null.");
            if (eventService == null) throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            if (fileSystemWalker == null) throw new ArgumentNullException(nameof(fileSystemWalker), "[NullGuard] fileSystemWalker is null.");
            if (logger == null) throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            if (timer == null) throw new ArgumentNullException(nameof(timer), "[NullGuard] timer is null.");
            _cloudDriveDatabase = cloudDriveDatabase;
            _fileSystem = fileSystem;
            _cloudDriveService = cloudDriveService;
            _photosService = photosService;
            _eventService = eventService;
            _appSettings = appSettings;
            _fileSystemWalker = fileSystemWalker;
            _timer = timer;
            _logger = logger;
            _pathsForDeletion = new HashSet<string>();
        }

        public bool IsThumbnailValid([NotNull] string thumbnailPath)
        {
            if (thumbnailPath == null) throw new ArgumentNullException(nameof(thumbnailPath), "[NullGuard] thumbnailPath is null.");
            if (!_fileSystem.Exists(thumbnailPath))
            {
                return false;
            }

            // The file is opened directly through File rather than _fileSystem, so the existence
            // check and the read can disagree if the file changes in between.
            using (var thumbnailFile = File.OpenRead(thumbnailPath))
            {
                // Fewer than 8 bytes cannot hold a PNG signature or a JPEG header, so the file is
                // rejected.
                if (thumbnailFile.Length < 8)
                {
                    return false;
                }

                var header = new byte[8];
                thumbnailFile.Read(header, 0, header.Length);

                // if it has a jpeg header, let's check the trailer
                if (header.IsJpegHeader())
                {
                    // A JPEG is only accepted when its last two bytes form the trailer. A download
                    // that was cut short therefore counts as invalid.
                    header = new byte[2];
                    thumbnailFile.Seek(thumbnailFile.Length - header.Length, SeekOrigin.Begin);
                    thumbnailFile.Read(header, 0, header.Length);

                    return header.IsJpegTrailer();
                }

                return header.IsPngHeader();
            }
        }

        public Cover[] GetAlbumCovers([NotNull] string albumNodeId)
        {
            if (albumNodeId == null) throw new ArgumentNullException(nameof(albumNodeId), "[NullGuard] albumNodeId is null.");

            // The download below is started without being awaited, so the covers returned here may
            // not have ThumbnailPath set yet. Callers learn that downloads have finished through
            // AlbumCoversReadyEvent.
            var covers = Cover.CreateCovers(_cloudDriveDatabase.GetCovers(albumNodeId).ToArray());

            // Dispatch parallel tasks to download covers
            DownloadAlbumCoverThumbnailsAsync(albumNodeId, covers);

            return covers ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Photos.Cover[] Amazon.CloudDrive.Services.Photos.ThumbnailWorker::GetAlbumCovers(System.String)' is null.");
        }

        /// <summary>
        /// Downloads one thumbnail and writes it to thumbnailPath, overwriting any existing file. A
        /// non-success response, or one without data, throws before any file is created. A failure
        /// while copying is counted, logged and rethrown, and may leave a partial file behind.
        /// </summary>
        public async Task<string> GetThumbnail([NotNull] string nodeId, [CanBeNull] string ownerId,
                                               [NotNull] string viewBox, string cropOffset = null, string cropSize = null,
                                               string thumbnailPath = null)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            if (viewBox == null) throw new ArgumentNullException(nameof(viewBox), "[NullGuard] viewBox is null.");

            // An empty path is treated the same as null, so the default location is derived from
            // the node and the view box.
            if (string.IsNullOrEmpty(thumbnailPath))
            {
                thumbnailPath = CreateDefaultPath(nodeId, viewBox);
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Thumbnail, Pivots.Attempt.Attempt, 1);

            var http = await _cloudDriveService.DownloadThumbnail(nodeId, ownerId, viewBox,
                           ThumbnailClipFit, cropOffset, cropSize).ConfigureAwait(false);
            if (!http.IsSuccessStatusCode || http.Data == null)
            {
                throw new AmazonHttpResponseException(http);
            }

            try
            {
                using (var data = http.Data)
                {
                    using (var thumbnailStream = File.Create(thumbnailPath))
                    {
                        await data.CopyToAsync(thumbnailStream).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Thumbnail, Pivots.Attempt.Failed, 1);
                App.Logger.Error(ex, "Failed to download thumbnail to " + thumbnailPath);

                throw;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Thumbnail, Pivots.Attempt.Success, 1);

            return thumbnailPath ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.Photos.ThumbnailWorker::GetThumbnail(System.String,System.String,System.String,System.String,System.String,System.String)' is null.");
        }

        [ExcludeFromCodeCoverage]
        public static string CreateDefaultPath([NotNull] string nodeId, [NotNull] string viewBox)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            if (viewBox == null) throw new ArgumentNullException(nameof(viewBox), "[NullGuard] viewBox is null.");

            // Commas become underscores. Example: node "abc" with view box "400,300" gives
            // abc_400_300.jpeg under the thumbnail folder.
            return Path.Combine(Constants.ThumbnailPath, $"{nodeId}_{viewBox.Replace(',', '_')}.jpeg") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.Photos.ThumbnailWorker::CreateDefaultPath(System.String,System.String)' is null.");
        }

        /// <summary>
        /// Returns how many deletes succeeded. A path that throws is logged and skipped, so one bad
        /// file does not stop the rest.
        /// </summary>
        public int DeleteThumbnails([NotNull] IEnumerable<string> thumbnailPaths)
        {
            if (thumbnailPaths == null) throw new ArgumentNullException(nameof(thumbnailPaths), "[NullGuard] thumbnailPaths is null.");

            var count = 0;
            foreach (var thumbnailPath in thumbnailPaths)
            {
                try
                {
                    count += DeleteThumbnail(thumbnailPath) ? 1 : 0;
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to delete " + thumbnailPath + ": " + e.Message);
                }
            }

            return count;
        }

        public async Task GetSmartCroppedThumbnail([NotNull] string nodeId, [CanBeNull] string ownerId,
            double viewBoxWidth, double viewBoxHeight, string thumbnailPath = null)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            try
            {
                var response = await _photosService.CreateCollageNarrative(nodeId).ConfigureAwait(false);
                // Only the first node of the collage narrative is used.
                var nodeNarrative = response.Data?.Collage?.Nodes?.FirstOrDefault();
                var focalBox = nodeNarrative?.FocalBox;
                ContentProperties imageProperties = nodeNarrative?.NodeInfo?.ContentProperties;

                // Cases where focalboxes are unavailable:
                //  - veryNew images (modified recently)
                //  - video files (no width or height)
                //  - Non-photo document formats: [PSD, AI, EPS]
                // Excluding these cases as it could cause incorrect image thumbnail
                // Add more checks here if necessary to determine image like format
                if (!response.IsSuccessStatusCode || imageProperties?.Image == null)
                {
                    await PerformMiracleCrop(nodeId, ownerId, viewBoxWidth, viewBoxHeight, imageProperties, thumbnailPath).ConfigureAwait(false);
                    return;
                }

                var cropInfo =
                    GetCropInfoUsingFocalbox(imageProperties.Image.Width.Value, imageProperties.Image.Height.Value,
                        viewBoxWidth, viewBoxHeight, focalBox);

                await GetThumbnail(nodeId, ownerId, $"{viewBoxWidth},{viewBoxHeight}",
                    string.Format("{0},{1}", cropInfo.CropOffsetLeft, cropInfo.CropOffsetTop),
                    string.Format("{0},{1}", cropInfo.Width, cropInfo.Height),
                    thumbnailPath
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get collageNarrative or download thumbnail for node");
                throw;
            }
        }

        /// <summary>
        /// Used when no focal box can be relied on. For a tall image that is larger than the view
        /// box in both dimensions, it trims the top and bottom so that only a middle band is
        /// requested. Any other image is requested uncropped.
        /// </summary>
        private async Task PerformMiracleCrop(string nodeId,
            [CanBeNull] string ownerId, double viewBoxWidth, double viewBoxHeight,
            [CanBeNull] ContentProperties contentProperties, [CanBeNull] string thumbnailPath)
        {
            // Image dimensions come from the narrative's content properties when they are present.
            // Otherwise they come from the local database record. With no record at all, width and
            // height both become 0.
            var imageRecord = contentProperties?.Image ??
                              _cloudDriveDatabase.GetImageRecord(nodeId);
            var width = imageRecord?.Width ?? 0;
            var height = imageRecord?.Height ?? 0;

            // Only generate downloadMiracle for images that don't fit the view box.
            // i.e. Images with height > width that are larger than the view box generate
            // letter-box effect and by doing a miracle crop, this can be resolved.
            if (imageRecord == null
                || width >= height
                || width <= viewBoxWidth
                || height <= viewBoxHeight)
            {
                await GetThumbnail(nodeId, ownerId, $"{viewBoxWidth},{viewBoxHeight}", null, null,
                               thumbnailPath).ConfigureAwait(false);

                return;
            }

            // crop top by 25%
            var offsetTop = Convert.ToInt32(height * 0.25f);

            // height is original height minus Offset and trim 25% bottom
            var newCropHeight = Convert.ToInt32((height - offsetTop) * 0.75f);
            // width is same as original width

            await GetThumbnail(nodeId, ownerId, $"{viewBoxWidth},{viewBoxHeight}", $"0,{offsetTop}",
                       $"{width},{newCropHeight}", thumbnailPath).ConfigureAwait(false);
        }

        // returns the offset of the crop function needs point from top left
        // other platforms may define the offset from the middle or other point
        private CropInfo GetCropInfoUsingFocalbox(
            int imageWidth,
            int imageHeight,
            double viewBoxWidth,
            double viewBoxHeight,
            FocalBox focalBox)
        {
            var cropInfo = new CropInfo();

            // A square image counts as portrait here, so its width is kept whole.
            var isPortraitImage = imageWidth <= imageHeight;
            // The crop rectangle must have the view box's aspect ratio. Example: a 400x300 view
            // box gives 1.333.
            var desiredAspectRatio = viewBoxWidth / viewBoxHeight;

            if (isPortraitImage)
            {
                // setting image width as max possible
                // the dimension which needs cropping
                cropInfo.Width = imageWidth;
                // caclculating height based on desired ratio
                cropInfo.Height = (int)(cropInfo.Width / desiredAspectRatio);

                if (cropInfo.Height > imageHeight)
                {
                    // if recalculated height exceeds original height
                    // set original height and recalculate
                    cropInfo.Height = imageHeight;
                    cropInfo.Width = (int)(cropInfo.Height * desiredAspectRatio);
                }
            }
            else
            {
                // setting image height as max possible
                cropInfo.Height = imageHeight;
                // caclculating width based on desired ratio
                cropInfo.Width = (int)(cropInfo.Height * desiredAspectRatio);

                // This catches view boxes that are wider than the image's own ratio. Keeping the
                // full height would then ask for more columns than exist.
                if (cropInfo.Width > imageWidth)
                {
                    // if recalculated width exceeds original width
                    // set original width and recalculate
                    cropInfo.Width = imageWidth;
                    cropInfo.Height = (int)(cropInfo.Width / desiredAspectRatio);
                }
            }

            // if we don't have focalbox values set the default center crop
            if (focalBox != null)
            {
                // Only the offset on the cropped axis is set here. The other offset keeps its
                // default of 0.
                AddFocalBoxCropInfoOffset(ref cropInfo,
                    imageWidth,
                    imageHeight,
                    focalBox,
                    isPortraitImage);
            }
            else
            {
                AddCenteredCropOffset(ref cropInfo,
                    imageWidth,
                    imageHeight);
            }

            return cropInfo;
        }

        private static void AddCenteredCropOffset(ref CropInfo cropInfo,
            int originalImageWidth,
            int originalImageHeight)
        {
            // Integer division splits the spare pixels evenly, so the crop sits in the middle.
            // Example: a 3000x4000 image with a 3000x2250 crop gives left 0, top 875.
            cropInfo.CropOffsetLeft = (originalImageWidth - cropInfo.Width) / 2;
            cropInfo.CropOffsetTop = (originalImageHeight - cropInfo.Height) / 2;
        }

        /// <summary>
        /// The ratios in focalBox are fractions of the image size. The focal area is widened by 20%
        /// on its far edge, and its near edge is pulled back by 20% of its distance from the
        /// origin. The near offset is capped at 25% of the height (portrait) or 10% of the width
        /// (landscape), then pushed further if the padded focal area would still be cut off.
        /// </summary>
        private static void AddFocalBoxCropInfoOffset(
            ref CropInfo cropInfo,
            int imageWidth,
            int imageHeight,
            FocalBox focalBox,
            bool portrait = false)
        {
            var focalWidthPadding = 0.20f;
            var leftFocalBoxValue = imageWidth * focalBox.LeftRatio;
            var topFocalBoxValue = imageHeight * focalBox.TopRatio;
            var rightFocalBoxValue = leftFocalBoxValue + imageWidth * focalBox.WidthRatio * (1 + focalWidthPadding);
            var bottomFocalBoxValue = topFocalBoxValue + imageHeight * focalBox.HeightRatio * (1 + focalWidthPadding);
            var topOffsetPadding = Convert.ToInt32(imageHeight * 0.25f);
            var leftOffsetPadding = Convert.ToInt32(imageWidth * 0.10f);
            if (portrait)
            {
                // in case of portrait, when we want to crop out extra part from top they will be part of topOffsetPadding
                // in case of recalculation we need part of left Offset
                var upperBound = (uint)(topFocalBoxValue * (1 - focalWidthPadding));
                // check if focalbox feature's upper bound can be cropped or it has to limited to some given boundary
                // set crop offset as minimum for both conditions

                cropInfo.CropOffsetTop = (int)Math.Min(upperBound, topOffsetPadding);

                // If we've cropped the image, then we could have a bottom-overlap - so let's take account of the possible overlap
                // In case of overlap we get a negative value from calculations, so we check if we have positive value only
                var overlap = (int)(bottomFocalBoxValue - (cropInfo.CropOffsetTop + cropInfo.Height));
                if (overlap > 0)
                {
                    cropInfo.CropOffsetTop += overlap;
                }
            }
            else
            {
                // in case of landscape, when we want to crop out extra part from left they will be part of leftOffsetPadding
                // in case of recalculation we need part of top Offset

                var leftBound = (uint)(leftFocalBoxValue * (1 - focalWidthPadding));

                // check if focalbox feature's left can be cropped or it has to be limited to some given boundary
                // set crop offset as minimum for both conditions
                cropInfo.CropOffsetLeft = (int)Math.Min(leftBound, leftOffsetPadding);

                // If we've cropped the image, then we could have a right-overlap - so let's take account of the possible overlap
                // In case of overlap we get a negative value from calculations, so we check if we have positive value only
                var overlap = (int)(rightFocalBoxValue - (cropInfo.CropOffsetLeft + cropInfo.Width));
                if (overlap > 0)
                {
                    cropInfo.CropOffsetLeft += overlap;
                }
            }
        }

        /// <summary>
        /// An empty or null path is counted as deleted without touching the file system.
        /// </summary>
        private bool DeleteThumbnail(string thumbnailPath)
        {
            // If thumbnailPath is null or empty then consider it as success
            return string.IsNullOrEmpty(thumbnailPath) || _fileSystem.Delete(thumbnailPath);
        }

        /// <summary>
        /// Iterates across a collection of cover records, to obtain a thumbnail for the required collage
        /// This asynchronous task does'nt block the main program while downloads are in progress
        /// </summary>
        private async Task DownloadAlbumCoverThumbnailsAsync(string albumNodeId, Cover[] albumCovers)
        {
            // If empty albumCovers passed in - publish event with only the empty album
            //   to display the appropriate empty album image
            if (albumCovers.Length == 0)
            {
                _eventService.Publish(new AlbumCoversReadyEvent(albumNodeId, Cover.AsEmptyAlbum()));
                return;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Cover, Pivots.Attempt.Attempt, 1);
            bool albumSuccess = true;
            try
            {
                // thumbnails and covers are 1:1 for all covers
                foreach (var albumCover in albumCovers)
                {
                    // A cover whose file at ExpectedPath already passes the header check is reused
                    // without downloading it again.
                    if (!IsThumbnailValid(albumCover.ExpectedPath))
                    {
                        await GetThumbnail(
                            nodeId: albumCover.NodeId,
                            ownerId: albumCover.OwnerId,
                            viewBox: albumCover.CoverType.ThumbnailSize(),
                            thumbnailPath: albumCover.ExpectedPath).ConfigureAwait(false);
                    }
                    albumCover.ThumbnailPath = albumCover.ExpectedPath;
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Cover, Pivots.Attempt.Failed, 1);
                App.Logger.Error(ex, $"Failed to download one or more cover thumbnails for node {albumNodeId}");
                albumSuccess = false;
            }
            finally
            {
                if (albumSuccess)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Cover, Pivots.Attempt.Success, 1);
                    _eventService.Publish(new AlbumCoversReadyEvent(albumNodeId, albumCovers));
                }
            }
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric { get; } = HealthMetrics.WorkerCrash.Thumbnail;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric { get; } =
            HealthMetrics.WorkerRestartedTooManyTimes.Thumbnail;
        public Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Each folder is cleaned once right away, and then again on every timer tick. The interval
        /// is re-read from the settings on each tick.
        /// </summary>
        public Task<bool> Start()
        {
            // Start timer for periodical thumbnail deletion
            DeleteExpiredThumbnails(Constants.ThumbnailPath, _appSettings.DeleteThumbnailsInDays);

            _timerSubscription = _timer.TickEvery(
                () => TimeSpan.FromDays(_appSettings.DeleteThumbnailsInDays),
                dto => Task.Run(() => DeleteExpiredThumbnails(Constants.ThumbnailPath, _appSettings.DeleteThumbnailsInDays)).ObserveFaults(),
                lastRefreshed: null
            );

            // Start timer for periodical This Day thumbnail deletion
            DeleteExpiredThumbnails(Constants.ThisDayThumbnailPath, _appSettings.DeleteThisDayThumbnailsInDays);

            _thisDayTimerSubscription = _timer.TickEvery(
                () => TimeSpan.FromDays(_appSettings.DeleteThumbnailsInDays),
                dto => Task.Run(() => DeleteExpiredThumbnails(Constants.ThisDayThumbnailPath, _appSettings.DeleteThisDayThumbnailsInDays)).ObserveFaults(),
                lastRefreshed: null
            );

            return Task.FromResult(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Photos.ThumbnailWorker::Start()' is null.");
        }

        /// <summary>
        /// Removes every entry under path whose modified date is at least deleteInDays old, except
        /// the root folder itself. Example: with deleteInDays 7, a file last modified 8 days ago is
        /// removed.
        /// </summary>
        private async Task DeleteExpiredThumbnails(string path, int deleteInDays)
        {
            var walkResult = await _fileSystemWalker.Walk(path).ConfigureAwait(false);
            var thumbnailsToDelete =
                walkResult
                    .Where(fso => fso.FileSystemObject != null && fso.FileSystemObject.ModifiedDate <= DateTimeOffset.Now.AddDays(-deleteInDays) && !fso.FsoPath.Equals(path, StringComparison.Ordinal))
                    .Select(fso => fso.FsoPath);
            var deleted = DeleteThumbnails(thumbnailsToDelete);
            // Count() enumerates the filter query again, so the total reflects a second pass over
            // the walk result.
            App.Logger.Information($"Successfully deleted {deleted} expired thumbnails out of {thumbnailsToDelete.Count()}");
        }

        /// <summary>
        /// All queued paths are attempted. The queue is cleared even when some deletes fail, so
        /// failed paths are not retried.
        /// </summary>
        public void FlushPathsForDeletion()
        {
            lock (_pathsForDeletion)
            {
                foreach (var item in _pathsForDeletion)
                {
                    try
                    {
                        bool succeeded = DeleteThumbnail(item);
                        string message = succeeded ? "success" : "failed";
                        _logger.Information("Deleting queued path " + item + ": " + message);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Failed to delete " + item + ": " + e.Message);
                    }
                }
                _pathsForDeletion.Clear();
            }
        }

        public void AddPathForDeletion([NotNull] string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path), "[NullGuard] path is null.");

            // Paths that do not exist are never queued. The HashSet and the Contains check keep
            // duplicates out.
            if (!_fileSystem.Exists(path))
                return;
            lock (_pathsForDeletion)
            {
                if (_pathsForDeletion.Contains(path))
                    return;

                _pathsForDeletion.Add(path);
                // A full queue is flushed while the lock is still held. The lock is re-entrant for
                // the same thread, so FlushPathsForDeletion can take it again.
                if (_pathsForDeletion.Count >= _appSettings.MaxThumbnailsPathsForDeletionCount)
                {
                    _logger.Information("Max queued paths count reached");
                    FlushPathsForDeletion();
                }
            }
        }

        /// <summary>
        /// Only the periodic timers are stopped. Queued paths are left where they are.
        /// </summary>
        public Task<bool> Stop()
        {
            _timerSubscription?.Dispose();
            _timerSubscription = null;
            _thisDayTimerSubscription?.Dispose();
            _thisDayTimerSubscription = null;

            return Task.FromResult(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Photos.ThumbnailWorker::Stop()' is null.");
        }

        private struct CropInfo
        {
            public int Width;
            public int Height;
            public int CropOffsetTop;
            public int CropOffsetLeft;
        }
    }
}
