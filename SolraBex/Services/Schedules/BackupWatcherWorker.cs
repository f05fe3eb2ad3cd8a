/*
 * Watches each backup schedule's local folder and turns file system events into backup change
 * notifications for subscribers. Start checks each schedule's external drive and destination
 * state, then adds a watcher per local path. Each watcher's events pass through
 * HandleFileSystemChange, which drops other change types and missing or ignored paths. It
 * publishes file changes directly and queues folder changes, while photo library events reach the
 * same queue only after a five-second per-path debounce. RunLoop drains that queue one request per
 * pass, publishing each as a folder change, and sleeps on an auto-reset event that enqueuing and
 * cancellation both signal; watchers that complete or error are rebuilt for the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.Schedules
{
    [RunContext(Mode = AppMode.Backup, Frequency = RunFrequency.Always)]
    public class BackupWatcherWorker : RunLoopWorker, IBackupWatcherService, IDisposable
    {
        /// <summary>
        /// Quiet period for the photo library debounce: a library's scan request is queued only
        /// once no further request for the same path has arrived for this long.
        /// </summary>
        private static readonly TimeSpan FiveSeconds = TimeSpan.FromSeconds(5);

        private readonly IObservableFileSystemWatcherFactory _observableFileSystemWatcherFactory;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly IFileSystemFilter _fileFilter;
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly IExternalDriveService _externalDriveService;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly INodeService _nodeService;

        /// <summary>
        /// Wakes the run loop early and is set on every enqueue and on cancellation. It starts
        /// signalled, so the first wait returns at once, and being auto-reset, one Set releases one
        /// wait.
        /// </summary>
        private readonly AutoResetEvent _event;
        /// <summary>
        /// File changes are published here on the watcher's callback thread, folder changes on the
        /// run loop's thread.
        /// </summary>
        private readonly SubjectLite<BackupWatcherChange> _backupChangeSubject;
        private readonly SubjectLite<BackupWatcherError> _watcherOnErrorSubject;
        /// <summary>
        /// Photo library scan requests before debouncing; every watched path subscribes its own
        /// debounce pipeline to this shared subject and disposes it with that path's entry.
        /// </summary>
        private readonly Subject<FolderEventRequest> _scanRequestsDebounceSubject;
        /// <summary>
        /// Keyed by the normalized watched path; holds each watcher with the one disposable
        /// covering all its subscriptions. Guarded by locking the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Tuple<IObservableFileSystemWatcher, IDisposable>> _subscriptionDictionary;
        /// <summary>
        /// Folder scans waiting for the run loop, in arrival order, guarded by locking the queue
        /// itself; an incoming path is skipped when a queued path is a case-insensitive prefix of
        /// it.
        /// </summary>
        private readonly Queue<FolderEventRequest> _backupFolderQueue;

        public BackupWatcherWorker(
            [NotNull] IAppSettings appSettings,
            [NotNull] TickTockTimer timer,
            [NotNull] ILogger logger,
            [NotNull] IObservableFileSystemWatcherFactory observableFileSystemWatcherFactory,
            [NotNull] ISchedulesManager schedulesManager,
            [NotNull] IAutoSaveDatabase autoSaveDatabase,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IFileSystemFilter fileFilter,
            [NotNull] IPhotoLibraryService photoLibraryService,
            [NotNull] IExternalDriveService externalDriveService,
            [NotNull] IManualUploadDatabase manualUploadDatabase,
            [NotNull] INodeService nodeService)
            : base(appSettings, timer, logger)
        {
            _observableFileSystemWatcherFactory = observableFileSystemWatcherFactory;
            _schedulesManager = schedulesManager;
            _autoSaveDatabase = autoSaveDatabase;
            _fileSystem = fileSystem;
            _fileFilter = fileFilter;
            _photoLibraryService = photoLibraryService;
            _externalDriveService = externalDriveService;
            _manualUploadDatabase = manualUploadDatabase;
            _nodeService = nodeService;

            _event = new AutoResetEvent(true);
            _backupChangeSubject = new SubjectLite<BackupWatcherChange>();
            _watcherOnErrorSubject = new SubjectLite<BackupWatcherError>();
            _scanRequestsDebounceSubject = new Subject<FolderEventRequest>();
            _backupFolderQueue = new Queue<FolderEventRequest>();
            _subscriptionDictionary = new Dictionary<string, Tuple<IObservableFileSystemWatcher, IDisposable>>();
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric =>
            HealthMetrics.WorkerCrash.ScheduleWatcher;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric =>
            HealthMetrics.WorkerRestartedTooManyTimes.ScheduleWatcher;

        public override Action<Exception> UnhandledException { get; set; }
        public override async Task<bool> Start()
        {
            // Before watching, each schedule is checked: a missing external drive may have come
            // back, and a destination node may have been deleted.
            var backups = _schedulesManager.ListSchedules();

            foreach (var backup in backups)
            {
                if (backup.ErrorCode == ScheduleError.ExternalDriveMissing)
                {
                    HandleDisconnectedDevice(backup);
                }

                // The await finishes each node check before that schedule's watcher is added.
                if (!string.IsNullOrEmpty(backup.DestinationNodeId))
                {
                    await HandleMissingDestinationNode(backup).ConfigureAwait(false);
                }

                // Added whatever the two checks above found; a path that is already watched is
                // ignored.
                AddFileSystemWatcherForPath(backup.LocalPath);
            }

            return await base.Start().ConfigureAwait(false);
        }

        public override Task<bool> Stop()
        {
            // ToList copies the entries before they are disposed and the dictionary cleared; each
            // entry's subscriptions are disposed before the watcher they listen to, as in
            // RemoveFileSystemWatcherForPath.
            lock (_subscriptionDictionary)
            {
                _subscriptionDictionary.Values.ToList().ForEach(
                    i =>
                    {
                        i.Item2.Dispose();
                        i.Item1.Dispose();
                    });
                _subscriptionDictionary.Clear();
            }

            return base.Stop();
        }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Cancelling sets the event, so a wait in progress returns at once instead of running
            // out the poll interval.
            using (var r = cancellationToken.Register(() => _event.Set()))
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Only the count is read under the lock, which is released before waiting so
                    // handlers can enqueue while the loop sleeps.
                    var isItemsInQueue = false;
                    lock (_backupFolderQueue)
                    {
                        isItemsInQueue = _backupFolderQueue.Count > 0;
                    }

                    if (!isItemsInQueue)
                    {
                        // Returns when an enqueue or cancellation sets the event, or after
                        // PollInterval, and the loop then re-checks cancellation and the queue;
                        // with a 30-second setting an idle loop wakes at least every 30 seconds.
                        _event.WaitOne(PollInterval);
                    }
                    else
                    {
                        try
                        {
                            // Handles exactly one request per pass, so a long queue drains over
                            // consecutive iterations that each re-check cancellation.
                            await RunLoopTask(cancellationToken).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException e)
                        {
                            // Cancellation thrown by RunLoopTask ends the loop instead of
                            // propagating.
                            App.Logger.Warning(e, "BackupWatcherWorker Stopped");
                            break;
                        }
                    }
                }
            }
        }

        private Task RunLoopTask(CancellationToken cancellationToken)
        {
            // Throwing before the dequeue leaves the pending request in the queue when
            // cancellation arrives.
            cancellationToken.ThrowIfCancellationRequested();

            lock (_backupFolderQueue)
            {
                // No count check is needed: RunLoop calls this only after seeing a non-empty
                // queue, and this is the only place entries are removed.
                var request = _backupFolderQueue.Dequeue();

                // Subscribers run while the queue lock is held, so enqueuing from other threads
                // waits until they return.
                _backupChangeSubject.OnNext(
                    new BackupWatcherChange
                    {
                        TargetType = TargetType.Folder,
                        BackupRecord = request.Record,
                        FileSystemPath = request.Path
                    });
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Read from settings on each use, so a changed setting applies from the next wait.
        /// </summary>
        private TimeSpan PollInterval =>
            TimeSpan.FromSeconds(AppSettings.BackupWatcherPollIntervalInSeconds);

        #region IBackupWatcherService
        public IObservable<BackupWatcherChange> BackupChangedSubject => _backupChangeSubject;
        public IObservable<BackupWatcherError> WatcherOnErrorSubject => _watcherOnErrorSubject;

        /// <summary>
        /// Returns early for a path already watched. Creation failures for a missing path or bad
        /// argument go to the error stream as LocalFolderNotFound and the log, not to the caller;
        /// success registers three subscriptions under one CompositeDisposable kept with the
        /// watcher.
        /// </summary>
        public void AddFileSystemWatcherForPath([NotNull] string path)
        {
            // Add, Remove and ResetupWatcher all work on this normalized form, so they agree on
            // dictionary keys.
            path = path.NormalizePathWithoutTrailingSlash();
            lock (_subscriptionDictionary)
            {
                if (_subscriptionDictionary.ContainsKey(path))
                {
                    return;
                }

                IObservableFileSystemWatcher watcher = null;
                try
                {
                    watcher = _observableFileSystemWatcherFactory.CreateWatcher(path);
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is ArgumentException)
                {
                    // Only these two exception types are caught; any other exception from the
                    // factory propagates to the caller, and the lock is released.
                    _watcherOnErrorSubject.OnNext(new BackupWatcherError
                    {
                        ErrorCode = ScheduleError.LocalFolderNotFound,
                        Path = path
                    });

                    Logger.Error(ex, $"Failed to setup watcher on path='{path}'");
                    return;
                }

                var compositeDisposable = new CompositeDisposable();
                // Events are handled with the normalized watched root, which
                // HandleFileSystemChange uses to find the schedule; stream errors go to
                // UnhandledException.
                watcher.Changed.Subscribe(
                        fileEvent =>
                        {
                            HandleFileSystemChange(fileEvent, path);
                        },
                        UnhandledException,
                        () =>
                        {
                            // Observable has completed, attempt to re-setup watchers if needed
                            ResetupWatcher(path, watcher);
                        })
                    .WithScope(compositeDisposable);
                // An error signal rebuilds the watcher just as completion does; ResetupWatcher
                // ignores signals from a watcher that has already been replaced.
                watcher.Errored.Subscribe(
                        _ =>
                        {
                            // attempt to re-setup watchers if needed
                            ResetupWatcher(path, watcher);
                        })
                    .WithScope(compositeDisposable);
                // Requests are grouped by path, a group closes after five quiet seconds, and only
                // its last request goes on. For example, requests for one library at 0, 1 and 2
                // seconds yield a single request at about 7 seconds, and a request at 9 seconds
                // opens a new group.
                _scanRequestsDebounceSubject
                    .GroupByUntil(
                        e => e.Path,
                        e => e,
                        grp => grp.Throttle(FiveSeconds))
                    .SelectMany(x => x.LastAsync())
                    .Subscribe(
                        scanRequest =>
                        {
                            lock (_backupFolderQueue)
                            {
                                var fileSystemPath = scanRequest.Path;

                                // skip the current entry if a queued entry already covers it
                                if (!_backupFolderQueue.Any(x => fileSystemPath.StartsWith(x.Path, StringComparison.OrdinalIgnoreCase)))
                                {
                                    App.Logger.Debug("Enqueing scan for {request}", scanRequest.Path);
                                    _backupFolderQueue.Enqueue(scanRequest);
                                    // Wakes a waiting run loop so the scan starts without waiting
                                    // out PollInterval.
                                    _event.Set();
                                }
                            }
                        })
                    .WithScope(compositeDisposable);

                // Stored only after all three subscriptions exist, so a failed creation leaves no
                // entry and a later call tries again.
                _subscriptionDictionary.Add(path, new Tuple<IObservableFileSystemWatcher, IDisposable>(watcher, compositeDisposable));
            }
        }

        /// <summary>
        /// Does nothing for a path that is not watched; subscriptions are disposed before the
        /// watcher they listen to.
        /// </summary>
        public void RemoveFileSystemWatcherForPath([NotNull] string path)
        {
            path = path.NormalizePathWithoutTrailingSlash();
            lock (_subscriptionDictionary)
            {
                if (_subscriptionDictionary.ContainsKey(path))
                {
                    _subscriptionDictionary[path].Item2.Dispose();
                    _subscriptionDictionary[path].Item1.Dispose();
                    _subscriptionDictionary.Remove(path);
                }
            }
        }
        #endregion IBackupWatcherService

        /// <summary>
        /// Called from a watcher's completion or error callback. It rebuilds only if the dictionary
        /// still holds this exact watcher, so a signal from a watcher already removed or replaced
        /// changes nothing. The nested calls take the same lock again, which a C# lock allows on
        /// the same thread.
        /// </summary>
        private void ResetupWatcher(string path, IObservableFileSystemWatcher watcher)
        {
            lock (_subscriptionDictionary)
            {
                if (_subscriptionDictionary.TryGetValue(path, out var entry) && entry.Item1 == watcher)
                {
                    RemoveFileSystemWatcherForPath(path);
                    AddFileSystemWatcherForPath(path);
                }
            }
        }

        private void HandleFileSystemChange(FileSystemEvent fileEvent, string backupPath)
        {
            // Only moves, renames, creates and modifies go further; every other change type ends
            // here.
            if (!new[] { ChangeType.Move, ChangeType.Rename, ChangeType.Create, ChangeType.Modify }.Contains(fileEvent.ChangeType))
            {
                return;
            }

            try
            {
                // All file system events should refer to existing files or folders, we only need to handle deletes within the monitoring worker
                if (!_fileSystem.Exists(fileEvent.FullPath))
                {
                    return;
                }
                Logger.Debug("{filePath} exists - continue processing", fileEvent.FullPath);
                if (_fileFilter.IsIgnored(fileEvent.FullPath, true))
                {
                    // file is of an illegal type for upload. Ignore it
                    return;
                }
            }
            catch (IOException e)
            {
                // An IOException from the existence or filter check drops just this event after
                // logging, leaving the watcher stream running.
                Logger.Error(e, $"File event ignored: {fileEvent}");
                return;
            }

            // Looked up by the watched root, not the changed path; null means no schedule owns
            // that root now, so the event is dropped.
            var scheduleRecord = _schedulesManager.GetScheduleRecordByPath(backupPath);
            if (scheduleRecord == null)
            {
                return;
            }

            // A folder that already has an auto-save record for this schedule is skipped; files
            // are not checked against that database here.
            if (fileEvent.TargetType == TargetType.Folder
                && _autoSaveDatabase.GetAutoSaveRecordByLocalPath(fileEvent.FullPath, scheduleRecord.ScheduleId) != null)
            {
                return;
            }

            if (fileEvent.TargetType == TargetType.Folder)
            {
                lock (_backupFolderQueue)
                {
                    // With a trailing slash on both paths, the prefix check matches whole folder
                    // names: a queued D:\Photos\ covers D:\Photos\2020\ but not D:\Photos2\.
                    var fileSystemPath = fileEvent.FullPath.NormalizePathWithTrailingSlash();

                    // skip the current entry if a queued entry already covers it
                    if (_backupFolderQueue.Any(x => fileSystemPath.StartsWith(x.Path, StringComparison.OrdinalIgnoreCase)))
                    {
                        return;
                    }

                    // Queued for the run loop rather than published at once, so later events under
                    // an already queued folder add nothing.
                    _backupFolderQueue.Enqueue(new FolderEventRequest(fileSystemPath, scheduleRecord));
                    _event.Set();
                }

                return;
            }

            // Checked before the plain-file case, so library content is never published as single
            // file changes.
            if (IsPhotoLibraryFileSystemEvent(fileEvent.FullPath, out var photoLibraryPath))
            {
                // Photo Library files are bursting and downloading its content begins immediately.
                // We have to debounce the file events for the bundle or for download control to work
                _scanRequestsDebounceSubject.OnNext(new FolderEventRequest(photoLibraryPath, scheduleRecord));
                return;
            }

            // Plain files are published at once on the watcher's callback thread, bypassing the
            // queue and the run loop.
            _backupChangeSubject.OnNext(new BackupWatcherChange
            {
                BackupRecord = scheduleRecord,
                FileSystemPath = fileEvent.FullPath,
                TargetType = TargetType.File
            });
        }

        /// <summary>
        /// Returns true with the path itself when it is a library; otherwise the service decides
        /// whether the path lies inside a library and supplies that library's path.
        /// </summary>
        private bool IsPhotoLibraryFileSystemEvent(string filePath, out string photoLibraryPath)
        {
            if (_photoLibraryService.IsPhotoLibraryPath(filePath))
            {
                photoLibraryPath = filePath;
                return true;
            }
            else
            {
                return _photoLibraryService.IsPhotoLibraryContent(filePath, out photoLibraryPath);
            }
        }

        /// <summary>
        /// Runs at start for schedules flagged with a missing external drive, and does nothing
        /// without a drive identifier or when HasExternalDriveChanged returns null. Any other
        /// result clears the error, unpauses the schedule and resumes its uploads, after first
        /// updating the path to the drive when it is mounted.
        /// </summary>
        private void HandleDisconnectedDevice(IScheduleRecord record)
        {
            if (string.IsNullOrEmpty(record.DriveIdentifier))
            {
                return;
            }

            var result = _externalDriveService.HasExternalDriveChanged(record.DriveIdentifier, record.LocalPath);
            if (result != null)
            {
                var (drive, driveMounted) = result;
                if (driveMounted)
                {
                    _schedulesManager.UpdateExternalDrivePath(record, drive);
                }
                _schedulesManager.SaveScheduleRecord(record, error: ScheduleError.None);
                _schedulesManager.UpdateSchedulePauseState(record, false);
                _manualUploadDatabase.ResumeUploadsForSchedule(record.ScheduleId);
            }
        }

        /// <summary>
        /// Only a deleted node changes the record, setting DestinationNodeNotAvailable; otherwise
        /// the record keeps whatever error it already had.
        /// </summary>
        private async Task HandleMissingDestinationNode(IScheduleRecord backup)
        {
            var isNodeDeleted = await _nodeService.IsNodeDeleted(backup.DestinationNodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            if (isNodeDeleted)
            {
                _schedulesManager.SaveScheduleRecord(backup, error: ScheduleError.DestinationNodeNotAvailable);
            }
        }

        public void Dispose() { Dispose(true); }

        /// <summary>
        /// Releases the wake event and the debounce subject; watchers and their subscriptions are
        /// released by Stop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _event?.Dispose();
                _scanRequestsDebounceSubject?.Dispose();
            }
        }

        /// <summary>
        /// Immutable folder scan request: the path to scan and the schedule record it belongs to.
        /// </summary>
        private class FolderEventRequest
        {
            public string Path { get; }
            public IScheduleRecord Record { get; }

            public FolderEventRequest(string path, IScheduleRecord record)
            {
                Path = path;
                Record = record;
            }
        }
    }
}
