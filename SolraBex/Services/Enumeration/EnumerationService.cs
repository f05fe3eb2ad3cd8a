/*
 * Walks local paths and turns what it finds into upload and auto-save database records, both for
 * backup schedules and for one-time manual uploads. Walk reads a bounded stream from the file
 * system walker and hands it on in fixed-size batches to BatchRunDatabaseOperations, which saves
 * the records, adds to the walk statistics and may publish the Apple Photos duplicates prompt.
 * Once a schedule walk finishes, deletions are found on a background task and the walk returns
 * without waiting for them. Manual uploads share a counter and a reset event: the first scan to
 * start publishes a start event, and the last one to finish publishes an end event. A timer
 * regularly moves the count of created backup records into a health metric.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;

using Database = Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.Enumeration
{
    public partial class EnumerationService : IEnumerationService, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IEventService _eventService;
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly INetworkDetector _networkDetector;
        private readonly IFileSystemWalker _fileSystemWalker;
        private readonly ICloudDriveChangesService _changesService;
        private readonly IAutoSaveCloudChanges _autoSaveCloudChanges;
        private readonly ISystemFileIdentifier _systemFileIdentifier;
        private readonly IFileSystem _fileSystem;
        private readonly IAppStatus _appStatus;
        private readonly IAppSettings _appSettings;
        private readonly IBackupPathMapper _backupPathMapper;
        private readonly IBackupFileChangeDetector _backupFileChangeDetector;
        private readonly INodeService _nodeService;
        private readonly ICustomerSettings _customerSettings;

        /// <summary>
        /// Guards _enumerations; each read and write of the set in the shown code is done under
        /// this lock, so checking for a schedule id and adding it happen as one step.
        /// </summary>
        private readonly object _enumerationLock = new object();
        /// <summary>
        /// Ids of schedules with a scan in progress. Because this is a set, adding an id that is
        /// already there has no effect, and a single Remove clears it.
        /// </summary>
        private readonly ISet<string> _enumerations;
        /// <summary>
        /// Carries requests to scan a schedule again later; OnNeedsRequeue exposes it. As a
        /// Subject, it only delivers requests raised after a subscriber has attached.
        /// </summary>
        private readonly Subject<BackupScanRequest> _needsRequeueSubject;

        /// <summary>
        /// Replaced on cancellation rather than reset: scans that already hold the old token stop,
        /// and scans started afterwards get a fresh token that is not cancelled.
        /// </summary>
        private CancellationTokenSource _manualEnumeratingCancellationTokenSource;
        
        /// <summary>
        /// If this is non zero, manual uploads are enumerating, else they aren't 
        /// </summary>
        private int _manualEnumeratingCount;

        // For reporting create counts for metrics outside the hot walk-enumerating loops
        private long _backupRecordCreatedCount;

        // A deep scan using quick scan can cause capped responses with contents from photos to be missed.
        // This delay makes sure that the deep scan is always scheduled later to avoid missing the photos whenever it gets cancelled.
        // Normally a deep scan takes about 2 minutes, so we set it to 30 minutes - 15 x avg time needed, so that there would always be a new deep scan.
        private static readonly TimeSpan DeepScanRequeueDelay = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Monitors the enumerations for Manual Uploads in progress
        /// This event monitors if there are any manual backup scans
        /// running in the system, we publish UploadEnumeratingEvents
        /// when the set of running scans goes from no active scans to at least one active one
        /// Once the set of scans become 0, we publish UploadEnumeratingEndEvent
        /// </summary>
        public EnumerationService(IAutoSaveDatabase autoSaveDatabase,
                                  IManualUploadDatabase manualUploadDatabase,
                                  IPhotoLibraryService photoLibraryService,
                                  IEventService eventService,
                                  INetworkDetector networkDetector,
                                  IFileSystemWalker fileSystemWalker,
                                  ICloudDriveChangesService changesService,
                                  IAutoSaveCloudChanges autoSaveCloudChanges,
                                  ISystemFileIdentifier systemFileIdentifier,
                                  IFileSystem fileSystem,
                                  IAppStatus appStatus,
                                  ILogger logger,
                                  IAppSettings appSettings,
                                  IBackupPathMapper backupPathMapper,
                                  IBackupFileChangeDetector backupFileChangeDetector,
                                  INodeService nodeService,
                                  ICustomerSettings customerSettings,
                                  TickTockTimer timer
        )
        {
            // Each of the eighteen arguments, the timer included, must be non-null; the service
            // stores or uses all of them.
            if (autoSaveDatabase == null) throw new ArgumentNullException(nameof(autoSaveDatabase));
            if (manualUploadDatabase == null) throw new ArgumentNullException(nameof(manualUploadDatabase));
            if (photoLibraryService == null) throw new ArgumentNullException(nameof(photoLibraryService));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (networkDetector == null) throw new ArgumentNullException(nameof(networkDetector));
            if (fileSystemWalker == null) throw new ArgumentNullException(nameof(fileSystemWalker));
            if (changesService == null) throw new ArgumentNullException(nameof(changesService));
            if (autoSaveCloudChanges == null) throw new ArgumentNullException(nameof(autoSaveCloudChanges));
            if (systemFileIdentifier == null) throw new ArgumentNullException(nameof(systemFileIdentifier));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (backupPathMapper == null) throw new ArgumentNullException(nameof(backupPathMapper));
            if (backupFileChangeDetector == null) throw new ArgumentNullException(nameof(backupFileChangeDetector));
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            
            // Starts signalled, meaning no manual upload is enumerating; EnumeratePaths resets it
            // when the first manual scan starts and sets it when the last one ends.
            ManualUploadsIdleEvent = new ManualResetEvent(true);
            _logger = logger;
            _eventService = eventService;
            _autoSaveDatabase = autoSaveDatabase;
            _manualUploadDatabase = manualUploadDatabase;
            _photoLibraryService = photoLibraryService;
            _networkDetector = networkDetector;
            _fileSystemWalker = fileSystemWalker;
            _changesService = changesService;
            _autoSaveCloudChanges = autoSaveCloudChanges;
            _systemFileIdentifier = systemFileIdentifier;
            _fileSystem = fileSystem;
            _appStatus = appStatus;
            _appSettings = appSettings;
            _backupPathMapper = backupPathMapper;
            _backupFileChangeDetector = backupFileChangeDetector;
            _nodeService = nodeService;
            _customerSettings = customerSettings;

            _enumerations = new HashSet<string>();
            _manualEnumeratingCancellationTokenSource = new CancellationTokenSource();
            _needsRequeueSubject = new Subject<BackupScanRequest>();
            // The interval is passed as a function that reads
            // EnumerationMetricReportingIntervalInSeconds, and the callback flushes the
            // created-record counter.
            timer.TickEvery(() => TimeSpan.FromSeconds(appSettings.EnumerationMetricReportingIntervalInSeconds),
                _ =>
                {
                    // Exchange reads the count and sets it to zero in one atomic step, so nothing
                    // added by scans on other threads is lost in between. For example, 120 creates
                    // since the last tick are reported once and the counter restarts at 0. A tick
                    // with nothing new reports nothing.
                    var creates = Interlocked.Exchange(ref _backupRecordCreatedCount, 0);
                    if (creates != 0)
                    {
                        App.AddHealthMetric(HealthMetrics.Schedules.BackupRecordCreated, creates);
                    }
                });
        }
        
        /// <summary>
        /// Exposed as IObservable so that callers can subscribe but cannot push requests.
        /// </summary>
        public IObservable<BackupScanRequest> OnNeedsRequeue => _needsRequeueSubject;

        private WalkStats Walk(string path, string destinationNodeId, ContentFilter contentFilter, CancellationToken cancellationToken,
            bool identifyDeletions = true,
            IScheduleRecord scheduleRecord = null,
            string photoLibraryPath = null,
            DateTimeOffset? nextUploadTime = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var stats = new WalkStats();
            // Loaded once and reused for every batch of this walk. For manual walks it stays null,
            // which sends RunDatabaseOperations down its one-time save path.
            var autoSaveRecords = scheduleRecord == null
                ? null
                : _autoSaveDatabase.GetRecordsForScheduleId(scheduleRecord.ScheduleId);
            var batch = new List<WalkedFileSystemObject>();

            var allWalkedFsosPaths = new List<string>();
            // The capacity equals the batch size, so the walker can run at most one batch ahead of
            // this loop.
            BlockingCollection<WalkedFileSystemObject> fileSystemStream = _fileSystemWalker.WalkAsync(path, capacity: _appSettings.FileSystemDatabaseMaxInsertSize, cancellationToken: cancellationToken);
            // Blocks while the stream is empty and ends once the walker marks the collection
            // complete.
            foreach (var walkedFso in fileSystemStream.GetConsumingEnumerable())
            {
                // The batch is flushed before the new item is added. With a size of 500, the 501st
                // item triggers a save of the first 500, and the next batch starts with that item.
                if (batch.Count == _appSettings.FileSystemDatabaseMaxInsertSize)
                {
                    BatchRunDatabaseOperations(stats, batch, path, destinationNodeId, contentFilter, cancellationToken,
                                               scheduleRecord, autoSaveRecords, photoLibraryPath, nextUploadTime);
                }

                batch.Add(walkedFso);
                // Every walked path is recorded, including ones that failed or were filtered out,
                // so a file that exists but was skipped is not treated as deleted.
                allWalkedFsosPaths.Add(walkedFso.FsoPath);
            }

            // Saves the last, partial batch. For example, 1,234 items with a size of 500 are saved
            // as 500, 500 and then 234.
            if (batch.Any())
            {
                BatchRunDatabaseOperations(stats, batch, path, destinationNodeId, contentFilter, cancellationToken,
                                           scheduleRecord, autoSaveRecords, photoLibraryPath, nextUploadTime);
            }

            
            // Runs without waiting, so Walk returns its statistics before deletions are processed.
            // The continuation logs the task status and any exception instead of passing it to the
            // caller. Manual uploads pass false here.
            if (identifyDeletions)
                Task.Run(() => IdentifyDeletions(scheduleRecord, allWalkedFsosPaths, cancellationToken))
                    .ContinueWith(t =>
                    {
                        _logger.Information(
                                            $"Identify deletions finished for the path: {path} | " +
                                            $"Exceptions: {t.Exception} | Status: {t.Status}");
                    });
            
            
            // The stream is disposed only once the walker has marked it complete.
            if (fileSystemStream.IsCompleted) fileSystemStream.Dispose();
            return stats;
        }

        private void IdentifyDeletions(IScheduleRecord scheduleRecord,
                                       IEnumerable<string> allWalkedFsosPaths, CancellationToken cancellationToken)
        {
            try
            {
                var asrToDelete = new List<AutoSaveRecord>();
                
                // Records are read again rather than reused from the start of the walk, so records
                // saved during this walk are included in the comparison.
                var asrForScheduleId = _autoSaveDatabase.GetRecordsForScheduleId(scheduleRecord.ScheduleId);
                // Turned into an array once so the records are not enumerated twice. A null result
                // gives a null dictionary.
                var enumerable = asrForScheduleId as IAutoSaveRecord[] ?? asrForScheduleId?.ToArray();

                // Keys are normalized without a trailing slash so they match walked paths. If two
                // records normalize to the same key, ToDictionary throws, the catch below handles
                // it, and no deletions happen on this run.
                var dbRecords = enumerable != null
                    ? enumerable.ToDictionary(
                                              asr => asr
                                                  .Path.NormalizePathWithoutTrailingSlash(),
                                              asr => asr as AutoSaveRecord)
                    : null;

                // Fills asrToDelete with records whose paths were not walked; photo library items
                // that still exist on disk are kept.
                IdentifyDeletes(asrToDelete, allWalkedFsosPaths, dbRecords, cancellationToken);
            
                // Upload records for the paths are removed first, then the auto-save records.
                if (asrToDelete.Any())
                {
                    _manualUploadDatabase.DeleteUploadRecordsForPaths(asrToDelete.Select(r => r.Path),
                                                                      scheduleRecord.ScheduleId);
                    var deletedCount = _autoSaveDatabase.DeleteAutoSaveRecords(asrToDelete);
                    _logger.Information($"Cleaned up {deletedCount} backup records");
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, and only by message, so a failed deletion pass never
                // fails the scan.
                _logger.Error($"Exception in identify deletions for path {scheduleRecord.LocalPath}: {e.Message}");
            }
        }
        
        void BatchRunDatabaseOperations(WalkStats stats, ICollection<WalkedFileSystemObject> batch, string path, string destinationNodeId, ContentFilter contentFilter, CancellationToken cancellationToken,
                                        IScheduleRecord scheduleRecord,
                                        IEnumerable<IAutoSaveRecord> autoSaveRecords = null, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
        {
            
            // The batch count is the number discovered, including failed and filtered items, while
            // saved is the number of records actually written.
            var saved = RunDatabaseOperations(batch, path, destinationNodeId, contentFilter, cancellationToken, autoSaveRecords, scheduleRecord, photoLibraryPath, nextUploadTime);
            stats.Add(batch.Count, saved);
            // Until the customer has seen the prompt, every batch that holds a .heic photo-library
            // item publishes it again, so one walk can publish it several times.
            if (!_customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt)
            {
                if (batch.Any(wfso =>
                    wfso.FileSystemObject != null && 
                    wfso.FileSystemObject is PhotoLibraryFileSystemObject && 
                    wfso.FileSystemObject.Path.EndsWith(".heic", StringComparison.OrdinalIgnoreCase)))
                {
                    _eventService.Publish(new ShowPromptForApplePhotosDuplicatesIntent());
                }
            }
            // Walk reuses this list. Without the clear, the batch would keep growing, the size
            // check would never match again, and items would be saved more than once.
            batch.Clear();
        }

        /// <summary>
        /// Cleanup IDisposables 
        /// </summary>
        public void Dispose()
        {
            // Disposes the current token source; sources replaced earlier were already cancelled
            // and dropped.
            _manualEnumeratingCancellationTokenSource?.Dispose();
            _needsRequeueSubject?.Dispose();
            ManualUploadsIdleEvent.Dispose();
        }

        /// <summary>
        /// A plain read of the counter; it is non-zero while at least one manual enumeration is
        /// running.
        /// </summary>
        public bool IsManualUploadsEnumerating => _manualEnumeratingCount != 0;

        public ManualResetEvent ManualUploadsIdleEvent { get; }

        public Task CancelManualUploadEnumeration()
        {
            // The fresh source is installed before the old one is cancelled, so a scan that starts
            // during cancellation picks up a token that is not cancelled.
            var cts = _manualEnumeratingCancellationTokenSource;
            _manualEnumeratingCancellationTokenSource = new CancellationTokenSource();
            cts.Cancel();
            return Task.CompletedTask;
        }

        public async Task OneTimeMediaImport([NotNull] IEnumerable<string> paths)
        {
            if (paths == null) throw new ArgumentNullException(nameof(paths));
            
            // The last folder in the destination is today's local date formatted as
            // year-month-day, so imports on the same day share one folder.
            var dateFormatter = DateTimeOffset.Now.ToString("yyyy-MM-dd");
            var hierarchy = new[]
            {
                Strings.clouddrive_desktop_mediaimport_picturesfolder,
                Strings.clouddrive_desktop_mediaimport_desktopfolder,
                Strings.clouddrive_desktop_mediaimport_mediaimportfolder,
                dateFormatter
            };

            // Finds or creates the nested destination folders. A null result ends the import
            // without walking or publishing anything.
            var node = await _backupPathMapper.GetOrCreateBackupDestination(hierarchy).ConfigureAwait(false);
            if (node == null)
            {
                // shouldn't ever happen but we already log in GetOrCreateBackupDestination
                return;
            }
            
            // start enumerate
            EnumerateOneTimeBackupUploadPaths(paths, node.NodeId, uploadMediaOnly:true);
            
            // Update the notification
            _eventService.Publish(new MediaImportStartEvent(){UploadDestination = string.Join(PathEx.DirectorySeparatorString, hierarchy)});
        }
            
        public void EnumerateOneTimeBackupUploadPaths([NotNull] IEnumerable<string> paths, string destinationNodeId = null, bool uploadMediaOnly = false)
        {
            if (paths == null) throw new ArgumentNullException(nameof(paths));
            
            // Counts the start of each manual upload, tagged when no network is available.
            App.AddBusinessMetric(BusinessMetrics.ManualUploadStart, 1,
                eventTag: _networkDetector.IsAvailable ? null : "NetworkUnavailable");
            _logger.Debug("Walking paths {paths} for upload", paths);
            // The token is captured now, so a later CancelManualUploadEnumeration cancels this
            // walk even though the field gets a new source.
            var token = _manualEnumeratingCancellationTokenSource.Token;
            EnumeratePaths(paths, destinationNodeId, token, uploadMediaOnly);
        }

        private void EnumeratePaths(IEnumerable<string> paths, string destinationNodeId,
                                    CancellationToken token, bool uploadMediaOnly = false)
        {
            _logger.Debug("walking paths {paths} for {type} to upload", paths, uploadMediaOnly ? "photos & videos" : "all files");
            var stopwatch = Stopwatch.StartNew();
            var stats = new WalkStats();
            try
            {
                // Batch metadata is set only when no batch is in progress, so uploads started back
                // to back join the running batch.
                if (!_manualUploadDatabase.BatchInProgress)
                {
                    _logger.Information("Batch started");
                    _manualUploadDatabase.LastBatchStartDate = TimestampHelper.UtcNow();
                    _manualUploadDatabase.BatchId = Guid.NewGuid().ToString("n");
                    _manualUploadDatabase.LastBatchCanceled = false;
                }
                // If we're the first manual upload scan publish a start which will show the toast
                if (Interlocked.Increment(ref _manualEnumeratingCount) == 1)
                {
                    // Only the caller that moved the count from zero to one publishes the start
                    // event and resets the idle event.
                    _eventService.Publish(new UploadEnumeratingStartEvent());
                    ManualUploadsIdleEvent.Reset();
                }
                // Paths are walked one after another. An exception stops the remaining paths, but
                // statistics already gathered are still reported. The filter is PhotosAndVideo for
                // media-only imports and PhotosAndVideo | Other otherwise, and deletions are never
                // identified here.
                foreach (var path in paths)
                {
                    // A photo library path, when found, makes the records PhotosImport uploads and
                    // drops Other from the filter in IsValid.
                    _photoLibraryService.TryGetPhotoLibrary(path, out var photoLibrary);
                    
                    // Walk throws on error
                    stats.Add(Walk(path, destinationNodeId, uploadMediaOnly ? (ContentFilter.PhotosAndVideo ) : (ContentFilter.PhotosAndVideo | ContentFilter.Other), token, identifyDeletions: false, photoLibraryPath: photoLibrary?.Path));
                }
                _logger.Information("all children of paths {paths} for {type} have been queued to be uploaded.", paths, uploadMediaOnly ? "photos & videos" : "all files");
            }
            catch (Exception exception)
            {
                // Caught here, so the caller of EnumerateOneTimeBackupUploadPaths never sees walk
                // failures.
                _logger.Warning(exception,
                    "not all children of paths {paths} for {type} have been queued to be uploaded.", paths, uploadMediaOnly ? "photos & videos" : "all files");
            }
            finally
            {
                // PersistedCount counts saved records, so a walk where everything was filtered out
                // still reports EnumerationEmpty.
                if (stats.PersistedCount > 0)
                {
                    App.AddHealthMetric(HealthMetrics.OneTimeBackups.FilesEnumerated, stats.PersistedCount);
                }
                else
                {
                    App.AddHealthMetric(HealthMetrics.OneTimeBackups.EnumerationEmpty);
                }
                
                stopwatch.Stop();
                App.AddHealthMetric(HealthMetrics.OneTimeBackups.EnumerationTime, stopwatch.ElapsedMilliseconds);
                if (stopwatch.ElapsedMilliseconds > 0)
                {
                    // Speed is discovered items per second; for example, 3,000 items in 1,500 ms
                    // gives 2,000. The zero-time check avoids dividing by zero.
                    App.AddHealthMetric(HealthMetrics.Performance.FileSystemWalkingSpeed, (long)(stats.DiscoveredCount / (stopwatch.ElapsedMilliseconds / 1000d)));
                }

                // If we're the last one out, and no more scans are running, publish an end which will turn off the toast view
                // A semaphore would be nicer, but this works
                if (Interlocked.Decrement(ref _manualEnumeratingCount) == 0)
                {
                    // Only the caller that brings the count back to zero publishes the end event
                    // and signals the idle event.
                    _eventService.Publish(new UploadEnumeratingEndEvent());
                    ManualUploadsIdleEvent.Set();
                }
            }
        }
    }
}
