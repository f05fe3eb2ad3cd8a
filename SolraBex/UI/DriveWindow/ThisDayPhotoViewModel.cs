/*
 * View model for a "this day" photo view, which keeps per-year photo collections, their thumbnail
 * files and the URL of the photo that is selected. The notification data comes from a cache.
 * Thumbnails and further node ids are loaded in batches, and each batch's results are written back
 * to that cache. Bound commands drive the loading and selection, and Subjects tell the view when a
 * card, the selected image or the collection changes. The constructor starts a background task
 * that sets web auth cookies and reports the outcome through CookieIsReady. ThisDayInfo must be
 * set, which InitializeThisDayInfo does, before the year index or any loading command is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Authentication;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.DelightersCache;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.Commands;
using JetBrains.Annotations;
using NullGuard;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public class ThisDayPhotoViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Display size is 16*15 by 9*15, so 240 by 135. The download size doubles that to 480 by
        /// 270, which gives a sharper image when shown at display size.
        /// </summary>
        private const double ThumbnailWidthRatio = 16.0;
        private const double ThumbnailResolution = 2.0;
        private const double ThumbnailHeightRatio = 9.0;
        private const double ThumbnailPixels = 15.0;
        public const double ThumbnailDisplayWidth = ThumbnailWidthRatio * ThumbnailPixels;
        public const double ThumbnailDisplayHeight = ThumbnailHeightRatio * ThumbnailPixels;
        private const double ThumbnailDownloadWidth = ThumbnailWidthRatio * ThumbnailPixels * ThumbnailResolution;
        private const double ThumbnailDownloadHeight = ThumbnailHeightRatio * ThumbnailPixels * ThumbnailResolution;
        private const string ThumbnailUrlViewBox = "viewBox=999";
        /// <summary>
        /// Suffix for thumbnail cache file names, "480_270". A node "abc" is stored as
        /// "abc_480_270.jpeg" under the thumbnail folder.
        /// </summary>
        private static readonly string ThumbnailViewBoxPathSafe =
            $"{ThumbnailDownloadWidth}_{ThumbnailDownloadHeight}";


        private readonly IDelightersNotificationCache<ThisDayNotification> _thisDayCache;
        private readonly IThumbnailService _thumbnailService;
        private readonly IPhotosService _photosService;
        private readonly IWebCookieManager _webCookieManager;
        private readonly IClock _clock;
        private readonly IAppSettings _appSettings;

        private readonly CloudDriveService
            _cloudDriveService;

        /// <summary>
        /// Completed by the background cookie task in the constructor and exposed through
        /// CookieIsReady.
        /// </summary>
        private readonly TaskCompletionSource<bool> _cookieIsReady = new TaskCompletionSource<bool>();
        /// <summary>
        /// Set by the cache lookup and written back to the cache after each batch load, so it must
        /// be non-null before any batch runs.
        /// </summary>
        private ThisDayNotification _thisDayNotification;
        private ThisDayInfo _thisDayInfo;
        /// <summary>
        /// Last photo passed to RefreshSelectedPhotoUrlAsync; selecting it again does nothing until
        /// CloseThisDayViewCommand clears it.
        /// </summary>
        private ThisDayPhotoInfo _previousSelectedPhoto;
        /// <summary>
        /// Owner id of the first year, taken at initialization and appended to every selected photo
        /// URL.
        /// </summary>
        private string _ownerId;
        private string _selectedUrl;
        private int _selectedYearIndex;
        private PhotoNodeMetadata _thisDayPhotoNodeMetadata;

        public ThisDayPhotoViewModel(IDelightersNotificationCache<ThisDayNotification> thisDayCache,
            IPhotosService photosService, IWebCookieManager webCookieManager, IThumbnailService thumbnailService,
            IClock clock, IAppSettings appSettings, CloudDriveService cloudDriveService)
        {
            // Every dependency is required; a null one throws before any background work or
            // command is created.
            if (thisDayCache == null)
            {
                throw new ArgumentNullException(nameof(thisDayCache));
            }

            if (photosService == null)
            {
                throw new ArgumentNullException(nameof(photosService));
            }

            if (webCookieManager == null)
            {
                throw new ArgumentNullException(nameof(webCookieManager));
            }

            if (thumbnailService == null)
            {
                throw new ArgumentNullException(nameof(thumbnailService));
            }

            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }

            // SelectedPhotoUrl starts empty and is later replaced from a background thread, first
            // by the base thumbnail address and then by each selected photo's URL.
            _selectedUrl = string.Empty;
            _thumbnailService = thumbnailService;
            _photosService = photosService;
            _webCookieManager = webCookieManager;
            _thisDayCache = thisDayCache;
            _clock = clock;
            _appSettings = appSettings;
            _cloudDriveService = cloudDriveService;

            // Fetches a base thumbnail address with no node id so the web auth cookies can be set
            // once in the background; CookieIsReady completes with true only after both steps
            // succeed, and with false if either throws.
            Task.Run(async () =>
            {
                try
                {
                    SelectedPhotoUrl = await _cloudDriveService.GetThumbnailUrl(string.Empty)
                        .ConfigureAwait(false);
                    await SetWebAuthCookies(SelectedPhotoUrl).ConfigureAwait(false);
                    _cookieIsReady.SetResult(true);
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, "Setting web auth cookies failed");
                    _cookieIsReady.TrySetResult(false);
                }
            });

            // Records the open, then loads data only the first time; on later opens ThisDayInfo is
            // already set and no loading runs.
            OpenThisDayView = new DelegateCommand(async o =>
            {
                App.AddHealthMetric(HealthMetrics.ThisDayView.ViewOpened);

                if (ThisDayInfo == null)
                {
                    InitializeThisDayInfo();
                }
            });

            OpenThumbnail = new DelegateCommand(async o =>
            {
                await RefreshSelectedPhotoUrlAsync((ThisDayPhotoInfo) o).ConfigureAwait(false);
            });

            // The parameter is a card index in the current year's collection. With 5 photos,
            // indexes 0 to 4 open a photo, while 5 or -1 are ignored.
            SelectThumbnailCommand = new DelegateCommand(o =>
            {
                int index = (int) o;

                if (index >= 0
                    && index < ThisDayInfo.PhotoMetadatas[SelectedYearIndex].PhotoCollection.Count)
                {
                    OpenThumbnail.Execute(ThisDayInfo.PhotoMetadatas[SelectedYearIndex].PhotoCollection[index]);
                }
            });

            // The parameter is a year index, and the start position is the number of thumbnails
            // already counted for that year, so each call moves on to the next batch.
            LoadThumbnails = new DelegateCommand(
                async o => await LoadNextBatchThumbnails((int) o, LoadedThumbnailAmount[(int) o]).ConfigureAwait(false));

            // The parameter is a year index; the new node ids are appended after the ones already
            // in that year's collection.
            LoadNodeIds = new DelegateCommand(async o => await LoadNextBatchNodeIds((int) o).ConfigureAwait(false));

            // Records metrics and passes the year index to OnCollectionSwitched subscribers; the
            // command itself does not change SelectedYearIndex.
            SwitchCollectionCommand = new DelegateCommand(o =>
            {
                App.AddBusinessMetric(BusinessMetrics.ThisDaySwitchCollectionButtonClicked);
                App.AddHealthMetric(HealthMetrics.ThisDayView.SwitchCollectionButtonClicked);
                _switchCollection.OnNext((int) o);
            });

            _closeThisDayView = new Subject<Unit>();
            CloseThisDayViewCommand = new DelegateCommand(_ =>
            {
                _closeThisDayView.OnNext(Unit.Default);
                // Clearing the last selection and going back to the first year sets up the next
                // opening; the year is reset only when ThisDayInfo is set.
                _previousSelectedPhoto = null;
                if (ThisDayInfo != null)
                {
                    SelectedYearIndex = 0;
                }
            });

            // The command lambdas above read these Subjects only when they run, so assigning them
            // after the commands is fine as long as the constructor has finished.
            _refreshThumbnailCard = new Subject<int>();
            _refreshSelectedImage = new Subject<Unit>();

            _switchCollection = new Subject<int>();
            TogglePreviousPhotoButton = new Subject<bool>();
            ToggleNextPhotoButton = new Subject<bool>();
        }

        public ThisDayInfo ThisDayInfo
        {
            [return: AllowNull]
            get => _thisDayInfo;
            set => this.RaiseAndSetIfChanged(ref _thisDayInfo, value);
        }

        public PhotoNodeMetadata ThisDayPhotoNodeMetadata
        {
            [return: AllowNull]
            get => _thisDayPhotoNodeMetadata;
            set => this.RaiseAndSetIfChanged(ref _thisDayPhotoNodeMetadata, value);
        }

        public string SelectedPhotoUrl
        {
            [return: AllowNull]
            get => _selectedUrl;
            set => this.RaiseAndSetIfChanged(ref _selectedUrl, value);
        }

        public int SelectedYearIndex
        {
            get => _selectedYearIndex;
            // The metadata is reassigned on every set, even when the index is unchanged. This
            // requires ThisDayInfo to be non-null and the index to be within PhotoMetadatas.
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedYearIndex, value);
                ThisDayPhotoNodeMetadata = ThisDayInfo.PhotoMetadatas[_selectedYearIndex];
            }
        }

        /// <summary>
        /// Store the amount of thumbnails loaded, used to track the right start of LoadThumbnents
        /// </summary>
        public List<int> LoadedThumbnailAmount { get; set; }

        /// <summary>
        /// Store the amount of nodeIds loaded, used to track the right start of LoadNodeIds
        /// </summary>
        public List<int> LoadedNodeIdAmount { get; set; }

        public ICommand OpenThumbnail { get; }

        public ICommand SelectThumbnailCommand { get; }

        public ICommand OpenThisDayView { get; }

        public ICommand LoadThumbnails { get; }

        public ICommand LoadNodeIds { get; }

        public ICommand CloseThisDayViewCommand { get; }

        /// <summary>
        /// Each Subject is exposed as an IObservable, so subscribers can only listen to it and
        /// cannot push values.
        /// </summary>
        public IObservable<Unit> OnCloseThisDayClicked => _closeThisDayView;

        public IObservable<int> OnThumbnailCardRefreshed => _refreshThumbnailCard;

        public IObservable<Unit> OnSelectedImageRefreshed => _refreshSelectedImage;

        public IObservable<int> OnCollectionSwitched => _switchCollection;

        public ICommand SwitchCollectionCommand { get; set; }

        public Subject<bool> TogglePreviousPhotoButton { get; set; }

        public Subject<bool> ToggleNextPhotoButton { get; set; }

        public Task<bool> CookieIsReady => _cookieIsReady.Task;

        private readonly Subject<int> _switchCollection;

        private readonly Subject<int> _refreshThumbnailCard;

        private readonly Subject<Unit> _refreshSelectedImage;

        private readonly Subject<Unit> _closeThisDayView;

        /// <summary>
        /// Uses the cached notification only if every year has a non-null PhotoCollection;
        /// otherwise ThisDayInfo stays null and the thumbnail step loops zero times. ThisDayInfo
        /// must be set before SelectedYearIndex, whose setter reads it. Because the method is async
        /// void, everything before the first await runs synchronously on the caller's thread.
        /// </summary>
        private async void InitializeThisDayInfo()
        {
            if (_thisDayCache.TryGet(out _thisDayNotification)
                && _thisDayNotification.ThisDayInfo.PhotoMetadatas.All(photoMetadata =>
                    photoMetadata.PhotoCollection != null))
            {
                ThisDayInfo = _thisDayNotification.ThisDayInfo;
                ReadLoadedThumbnailAmountFromCache();
                ReadLoadedNodeIdAmountFromCache();
                SelectedYearIndex = 0;
                _ownerId = ThisDayInfo.PhotoMetadatas[SelectedYearIndex].OwnerId;
            }

            await InitializeThisDayViewThumbnails().ConfigureAwait(false);
        }

        /// <summary>
        /// Counts the photos per year that already have a thumbnail path. For a year whose paths
        /// are "a.jpeg", "" and null, the count is 1.
        /// </summary>
        private void ReadLoadedThumbnailAmountFromCache()
        {
            LoadedThumbnailAmount = new List<int>(new int[ThisDayInfo.PhotoMetadatas.Count()]);

            for (int i = 0; i < ThisDayInfo.PhotoMetadatas.Count(); ++i)
            {
                foreach (var photo in ThisDayInfo.PhotoMetadatas[i].PhotoCollection)
                {
                    if (!string.IsNullOrEmpty(photo.ThumbnailPath))
                    {
                        LoadedThumbnailAmount[i]++;
                    }
                }
            }
        }

        /// <summary>
        /// Every photo in the collection already has a node id, so each year's count is the
        /// collection size.
        /// </summary>
        private void ReadLoadedNodeIdAmountFromCache()
        {
            LoadedNodeIdAmount = new List<int>(new int[ThisDayInfo.PhotoMetadatas.Count()]);

            for (int i = 0; i < ThisDayInfo.PhotoMetadatas.Count(); ++i)
            {
                LoadedNodeIdAmount[i] += ThisDayInfo.PhotoMetadatas[i].PhotoCollection.Count();
            }
        }

        /// <summary>
        /// Initialize ThisDayInfo with first batch of thumbnails
        /// </summary>
        private async Task InitializeThisDayViewThumbnails()
        {
            // For each year, loading is skipped when the loaded count has reached the smaller of
            // the collection size and the batch limit. With a limit of 10 and 4 photos, a count of
            // 4 skips the year. Otherwise the year loads from index 0, and photos that already
            // have a path are not requested again.
            for (int index = 0; index < (ThisDayInfo?.PhotoMetadatas.Count() ?? 0); ++index)
            {
                var loadedThumbnail = LoadedThumbnailAmount[index];
                var photoMetadata = ThisDayInfo.PhotoMetadatas[index];

                if (loadedThumbnail >= Math.Min(photoMetadata.PhotoCollection.Count(),
                        _appSettings.ThisDayPhotoMaxThumbnailsPerBatch))
                {
                    continue;
                }

                await LoadNextBatchThumbnails(index, 0).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Downloads a cropped thumbnail only when the cached file is not valid; in both cases the
        /// returned info points at the cache path. A failed download fails the task, and the batch
        /// loader reports it per result.
        /// </summary>
        private async Task<ThisDayPhotoInfo> GetThisDayThumbnailAsync(string nodeId, int year, string ownerId)
        {
            var thumbnailPath = Path.Combine(Constants.ThisDayThumbnailPath,
                $"{nodeId}_{ThumbnailViewBoxPathSafe}.jpeg");

            if (!_thumbnailService.IsThumbnailValid(thumbnailPath))
            {
                await _thumbnailService.GetSmartCroppedThumbnail(nodeId, ownerId, ThumbnailDownloadWidth,
                    ThumbnailDownloadHeight, thumbnailPath).ConfigureAwait(false);
            }

            return new ThisDayPhotoInfo(nodeId, year, thumbnailPath);
        }

        /// <summary>
        /// Loads up to one batch starting at startPhotoIndex. With 25 photos, a start of 20 and a
        /// limit of 10, the amount is min(5, 10) = 5, covering indexes 20 to 24. The counter is
        /// raised before the downloads finish.
        /// </summary>
        private async Task LoadNextBatchThumbnails(int yearIndex, int startPhotoIndex)
        {
            var ownerId = ThisDayInfo.PhotoMetadatas[yearIndex].OwnerId;
            var tasks = new List<Task<ThisDayPhotoInfo>>();
            var photoIndexes = new List<int>();
            var loadAmount = Math.Min(
                ThisDayInfo.PhotoMetadatas[yearIndex].PhotoCollection.Count() - startPhotoIndex,
                _appSettings.ThisDayPhotoMaxThumbnailsPerBatch);

            LoadedThumbnailAmount[yearIndex] += loadAmount;

            for (int i = startPhotoIndex; i < loadAmount + startPhotoIndex; ++i)
            {
                var photo = ThisDayInfo.PhotoMetadatas[yearIndex].PhotoCollection.ElementAt(i);
                
                // Only photos without a path are requested, and photoIndexes records each one's
                // card index in the same order as tasks.
                if (photo.ThumbnailPath == null || photo.ThumbnailPath == ""){
                    photoIndexes.Add(i);
                    tasks.Add(GetThisDayThumbnailAsync(photo.NodeId,
                       ThisDayInfo.PhotoMetadatas[yearIndex].Year,
                       ownerId));
                }
                
            }

            // Each task's outcome is reported separately, so one failed download does not stop the
            // others from being applied.
            var results = await tasks.WrapWhenAll().ConfigureAwait(false);

            for (int i = 0; i < results.Count(); i++)
            {
                var result = results[i];
                if (result.IsSuccess)
                {
                    App.AddHealthMetric(HealthMetrics.ThisDayView.CountOfThumbnailRequestSuccess);
                    // The path is matched back by node id, and the first photo with that id
                    // receives it.
                    ThisDayInfo.PhotoMetadatas[yearIndex].PhotoCollection
                        .Where(photo => photo.NodeId == result.TaskResult.NodeId).First()
                        .ThumbnailPath = result.TaskResult.ThumbnailPath;

                    // Cards are refreshed only for the year on screen; other years keep their new
                    // paths for when they are shown.
                    if (yearIndex == SelectedYearIndex)
                    {
                        // i indexes the results, which only hold photos that still needed a
                        // thumbnail, so photoIndexes maps it back to the card index. The value is
                        // copied into a local so the main-thread callback sees this iteration's
                        // number.
                        var thumbnailIndex = photoIndexes[i];
                        InvokeOnMainThread(() => _refreshThumbnailCard?.OnNext(thumbnailIndex));
                    }
                }
                else
                {
                    App.AddHealthMetric(HealthMetrics.ThisDayView.CountOfThumbnailRequestFailure);
                    App.Logger.Error(result.Exception, "Thumbnail download failed");
                }
            }

            // Writes the updated paths back to the cache, so the next initialization counts them
            // as loaded.
            _thisDayNotification.ThisDayInfo = ThisDayInfo;
            _thisDayCache.Save(_thisDayNotification);
        }

        private async Task LoadNextBatchNodeIds(int yearIndex)
        {
            // Asks for the smaller of the ids still missing and the batch limit. With TotalCount
            // 57, 50 ids held and a limit of 20, the counter rises by 7.
            var nodeIdsToRetrieveCount = Math.Min(
                ThisDayInfo.PhotoMetadatas[yearIndex]
                    .TotalCount - ThisDayInfo.PhotoMetadatas[yearIndex].PhotoCollection.Count(),
                _appSettings.ThisDayPhotoMaxNodeIdsPerBatch);

            LoadedNodeIdAmount[yearIndex] += nodeIdsToRetrieveCount;

            // The query uses today's month and day from the clock with the year's value, and the
            // current collection size as the offset.
            var nodeIdResult = await _photosService.GetThisDayContent(
                ThisDayInfo.PhotoMetadatas[yearIndex].OwnerId,
                _clock.Now.Month,
                _clock.Now.Day,
                ThisDayInfo.PhotoMetadatas[yearIndex].Year,
                ThisDayInfo.PhotoMetadatas[yearIndex].PhotoCollection.Count(),
                _appSettings.ThisDayPhotoMaxNodeIdsPerBatch)
                .ConfigureAwait(false);

            // On a failed status or a missing node list, only the failure metric is recorded and
            // the collection and cache stay unchanged.
            if (!nodeIdResult.IsSuccessStatusCode
                || nodeIdResult.Data?.Collection?.Nodes == null)
            {
                App.AddHealthMetric(HealthMetrics.ThisDayView.CountOfNodeIdRequestFailure);
                return;
            }

            foreach (var node in nodeIdResult.Data.Collection.Nodes)
            {
                // New entries get an empty thumbnail path, so the next thumbnail batch will
                // request them.
                ThisDayInfo.PhotoMetadatas[yearIndex].PhotoCollection.Add(
                    new ThisDayPhotoInfo(node.NodeId, ThisDayInfo.PhotoMetadatas[yearIndex].Year, ""));
            }

            _thisDayNotification.ThisDayInfo = ThisDayInfo;
            _thisDayCache.Save(_thisDayNotification);

            // Moves the view to this year and refreshes ThisDayPhotoNodeMetadata through the
            // setter.
            SelectedYearIndex = yearIndex;
        }

        public async Task RefreshSelectedPhotoUrlAsync(ThisDayPhotoInfo thisDayPhotoInfo)
        {
            if (thisDayPhotoInfo == null)
            {
                throw new ArgumentNullException(nameof(thisDayPhotoInfo));
            }

            // The photo is compared with == against the last selection, so reselecting it records
            // no metric and fetches no URL.
            if (_previousSelectedPhoto == thisDayPhotoInfo)
            {
                return;
            }

            App.AddBusinessMetric(BusinessMetrics.ThisDayThumbnailSelected);
            App.AddHealthMetric(HealthMetrics.ThisDayView.CountOfThumbnailsSelected);

            // We need to write this here to avoid deadlocks from using Clouddrive dispatch thread
            var photoNodeUrl = await _cloudDriveService.GetThumbnailUrl(thisDayPhotoInfo.NodeId)
                .ConfigureAwait(false);

            // The photo URL gets the viewBox query and the owner id taken at initialization.
            SelectedPhotoUrl = $"{photoNodeUrl}?{ThumbnailUrlViewBox}&ownerId={_ownerId}";

            // The URL is set before the notification, so subscribers read the new value; the
            // previous photo is recorded only after both steps, so a thrown URL fetch lets the
            // same photo be tried again.
            _refreshSelectedImage.OnNext(Unit.Default);

            _previousSelectedPhoto = thisDayPhotoInfo;
        }

        /// <summary>
        /// Returns the cookie manager's result; the constructor awaits it but does not check the
        /// returned value.
        /// </summary>
        public async Task<bool> SetWebAuthCookies(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            return await _webCookieManager.SetWebsiteAuthCookies(url).ConfigureAwait(false);
        }

        /// <summary>
        /// If given year is valid, return the index in ThisDayInfo
        /// Otherwise, return 0
        /// </summary>
        /// <param name="year">Target year</param>
        public int GetYearIndex(int year)
        {
            if (ThisDayInfo == null && _thisDayCache.TryGet(out _thisDayNotification))
            {
                InitializeThisDayInfo();
            }

            for (int index = 0; index < (ThisDayInfo?.PhotoMetadatas.Count() ?? 0); ++index)
            {
                if (ThisDayInfo.PhotoMetadatas[index].Year == year)
                {
                    return index;
                }
            }

            return 0;
        }

        /// <summary>
        /// Batch limits are exposed so the view can tell when to request the next batch.
        /// </summary>
        public int MaxThumbnailsPerBatch => _appSettings.ThisDayPhotoMaxThumbnailsPerBatch;

        public int MaxNodeIdsPerBatch => _appSettings.ThisDayPhotoMaxNodeIdsPerBatch;
    }
}
