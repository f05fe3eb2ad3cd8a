/*
 * Scans local paths on request and sorts each one against the sync database and file metadata,
 * then publishes the result as a PathChange on the Changed observable. Callers queue
 * FileScanRequest objects through RequestScan, and a set keyed by path holds them until their
 * start time passes. RunLoop wakes on an event or after the poll interval, takes the ready
 * requests under the set's lock, and hands them to ParallelAsync.ForEach, which calls ScanPath
 * with a parallelism limit read from GetQueues. ScanPath checks the file system first, then the
 * database, then the file metadata, and stops at the first rule that matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
	[RunContext(Mode = AppMode.Sync,
        Frequency = RunFrequency.Always)]
    public class FileScannerService : RunLoopWorker, IFileScannerService, IDisposable
    {
        private readonly Subject<PathChange> _changedSubject;
        /// <summary>
        /// Wakes RunLoop. RequestScan and the cancellation callback set it, and the loop waits on
        /// it while no requests are pending.
        /// </summary>
        private readonly AutoResetEvent _event;
		private readonly IFilesSyncMetadata _metadata;
        private readonly ISelectiveSyncService _selectiveSyncService;
		private readonly IFileSystem _fileSystem;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        /// <summary>
        /// Holds pending requests. FileScanRequest equality uses only Path, so Add drops a second
        /// request for a path that is already queued, and the first request's timing still applies.
        /// </summary>
        private readonly HashSet<FileScanRequest> _requestPaths;
        private Func<int> _queues;

        public FileScannerService(
			[NotNull] IAppSettings appSettings,
			[NotNull] TickTockTimer timer,
			[NotNull] ILogger logger,
			[NotNull] IFilesSyncDatabase filesSyncDatabase,
			[NotNull] IFilesSyncMetadata metadata,
			[NotNull] ISelectiveSyncService selectiveSyncService,
			[NotNull] IFileSystem fileSystem
				) : base(appSettings, timer, logger)
        {
            Guard.ArgumentNotNull(appSettings, nameof(appSettings));
            Guard.ArgumentNotNull(timer, nameof(timer));
            Guard.ArgumentNotNull(logger, nameof(logger));
            Guard.ArgumentNotNull(filesSyncDatabase, nameof(filesSyncDatabase));
			Guard.ArgumentNotNull(metadata, nameof(metadata));
            Guard.ArgumentNotNull(selectiveSyncService, nameof(selectiveSyncService));
			Guard.ArgumentNotNull(fileSystem, nameof(fileSystem));

            _filesSyncDatabase = filesSyncDatabase;
            _metadata = metadata;
            _selectiveSyncService = selectiveSyncService;
			_fileSystem = fileSystem;

            _changedSubject = new Subject<PathChange>();
            _requestPaths = new HashSet<FileScanRequest>();
            // Starts signalled, so the first wait in RunLoop returns at once instead of lasting a
            // poll interval.
            _event = new AutoResetEvent(initialState: true);
        }

        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.FileScannerPollIntervalInSeconds);
        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.FileScanner;
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.FileScanner;
        public override Action<Exception> UnhandledException { get; set; }

        public int GetQueues()
        {
            if (_queues == null)
            {
                // Built only once. Later calls invoke the delegate that CacheHelper.CacheValue
                // returns, which wraps AppSettings.FileScannerMaxQueues with a five-second span.
                _queues = CacheHelper.CacheValue(() => AppSettings.FileScannerMaxQueues, TimeSpan.FromSeconds(5));
            }

            return _queues();
        }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // The registration sets the event on cancellation, so a WaitOne in progress returns
            // early and the loop can break. Disposing the registration when the loop ends removes
            // the callback.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (true)
                {
                    if (_requestPaths.Count == 0)
                    {
                        // Returns on a RequestScan signal, on cancellation, or after PollInterval;
                        // without cancellation the loop goes back to check the set again.
                        _event.WaitOne(PollInterval);
                        if (!cancellationToken.IsCancellationRequested)
                            continue;
                        break;
                    }

                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // get the records that are ready to process
                    List<FileScanRequest> requestPaths;
                    lock (_requestPaths)
                    {
                        var now = DateTimeOffset.Now;
                        // Takes only requests whose StartTime has passed. For example, a request
                        // made at 10:00:00 with a StartDelay of 3 seconds stays in the set until a
                        // pass at or after 10:00:03. The list is copied before removal so the set
                        // is not changed while it is being enumerated.
                        requestPaths = _requestPaths.Where(x => x.StartTime <= now).ToList();
                        requestPaths.ForEach(x => _requestPaths.Remove(x));
                    }

                    try
                    {
                        // GetQueues is passed as a method rather than as a fixed number.
                        await ParallelAsync.ForEach(requestPaths, new ParallelAsyncOptions
                        {
                            MaxDegreeOfParallelism = GetQueues,
                            CancellationToken = cancellationToken
                        }, ScanPath, UnhandledException).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // ignore
                    }
                }
            }
        }

        public IObservable<PathChange> Changed => _changedSubject;

        public void RequestScan(FileScanRequest request)
        {
            Guard.ArgumentNotNull(request, nameof(request));

            // This public overload always wakes the run loop.
            RequestScan(request, triggerRunLoop: true);
        }

        /// <summary>
        /// With triggerRunLoop false, the request waits until the event is next set or the poll
        /// interval ends.
        /// </summary>
        public void RequestScan(FileScanRequest request, bool triggerRunLoop)
        {
            Guard.ArgumentNotNull(request, nameof(request));

            try
            {
                lock (_requestPaths)
                {
                    _requestPaths.Add(request);
                }
            }
            finally
            {
                // Sits in finally, so the loop is still signalled if adding to the set throws.
                if (triggerRunLoop)
                {
                    _event.Set();
                }
            }
        }

		/// <summary>
		/// The work runs synchronously and every exit returns a completed task. Rules are tested in
		/// order, and the first match publishes one PathChange, except the placeholder and
		/// undetermined-type cases, which publish nothing.
		/// </summary>
		private Task ScanPath(FileScanRequest request, CancellationToken cancellationToken)
        {
			if (cancellationToken.IsCancellationRequested)
				return Task.FromResult(true);

			var path = request.Path;
			// A path that does not exist is treated as null from here on.
			var fileSystemObject = _fileSystem.GetPath(path);
			if (!fileSystemObject.Exists)
            {
                fileSystemObject = null;
            }

			FilesSyncRecord syncRecord = null;
            FilesSyncRecord dbRecord = _filesSyncDatabase.GetFileByLocalPath(path);
            
			// change does not exist in the filesystem or database: send event for later processing
            if (fileSystemObject == null && dbRecord == null)
			{
				_changedSubject.OnNext(new PathChange
				{
					ChangeType = ChangeType.Unknown,
					Path = path,
                    TargetType = TargetType.Unknown,
				});
				return Task.FromResult(true);
			}

			// change is new and also not in the database; send event for immediate processing
			if (fileSystemObject != null && dbRecord == null)
			{
				_changedSubject.OnNext(new PathChange
				{
					ChangeType = ChangeType.Create,
					Path = path,
					TargetType = fileSystemObject.TargetType,
				});
				return Task.FromResult(true);
			}

			// placeholder records are skipped
			var isPlaceHolder = dbRecord.LastSynced == null && dbRecord.NodeId != null;
			if (isPlaceHolder)
			{
				return Task.FromResult(true);
			}

			// The path is read from the file system a second time. A target type of Unknown for
			// any reason other than NotFound produces no event.
			var otherFileSystemObject = _fileSystem.GetPath(path);

			// target type could not be determined; ignore it
			if (otherFileSystemObject.TargetType == TargetType.Unknown && otherFileSystemObject.UnknownReason != TargetTypeUnknownReason.NotFound)
			{
				return Task.FromResult(true);
			}

			// change does not exist in filesystem; it was deleted
			if (fileSystemObject == null && dbRecord != null)
			{
				_changedSubject.OnNext(new PathChange
				{
					ChangeType = ChangeType.Delete,
					Path = path,
					TargetType = TargetType.Unknown,
				});
				return Task.FromResult(true);
			}

			// Past the delete check, both fileSystemObject and dbRecord are non-null, and the
			// later dereferences and checks rely on this order.
			var metadata = _metadata.Get(path);
			// A record is looked up only when ValidateFileId accepts the metadata: first by NodeId
			// and, if none is found, by Uuid. Otherwise syncRecord stays null and the rename, move
			// and conflict rules are skipped.
			if (_metadata.ValidateFileId(metadata, path))
			{
				if (metadata.NodeId != null)
				{
					syncRecord = _filesSyncDatabase.GetFileByNodeId(metadata.NodeId);
				}
				
				if (syncRecord == null && metadata.Uuid != null)
				{
					syncRecord = _filesSyncDatabase.GetFileByUuid(metadata.Uuid);
				}
			}

			if (syncRecord != null)
			{
				// file/folder was renamed
				if (syncRecord.LocalParentPath == dbRecord.LocalParentPath && syncRecord.LocalName != dbRecord.LocalName)
				{
					// For example, dbRecord at /a/x.txt and syncRecord at /a/y.txt share the
					// parent /a, so a Rename is published for the current path.
					_changedSubject.OnNext(new PathChange
					{
						ChangeType = ChangeType.Rename,
						Path = fileSystemObject.Path,
						TargetType = fileSystemObject.TargetType,
					});
					return Task.FromResult(true);
				}

				// file was moved
				if (syncRecord.LocalPath != dbRecord.LocalPath)
				{
					// For example, /a/x.txt against /b/x.txt differs in parent, so the rename rule
					// misses and this one publishes Move.
					_changedSubject.OnNext(new PathChange
					{
						ChangeType = ChangeType.Move,
						Path = fileSystemObject.Path,
						TargetType = fileSystemObject.TargetType,
					});
					return Task.FromResult(true);
				}
			}

			// Only files are checked for content changes; folders fall through to the conflict and
			// selection rules.
			if (dbRecord != null && fileSystemObject.TargetType == TargetType.File)
			{
				// content was modified
				if (fileSystemObject.Size != dbRecord.Size || !fileSystemObject.ModifiedDate.EqualToSeconds(dbRecord.ModifiedDate))
				{
					// A size difference alone is enough, such as 100 bytes on disk against 120
					// recorded. Otherwise the dates are compared with EqualToSeconds.
					_changedSubject.OnNext(new PathChange
					{
						ChangeType = ChangeType.Modify,
						Path = fileSystemObject.Path,
						TargetType = fileSystemObject.TargetType,
					});
					return Task.FromResult(true);
				}
			}

			// file was moved to replace another file
			if (dbRecord != null && syncRecord != null)
			{
				// Reached when the metadata points at a record with the same LocalPath as the
				// stored one that != still tells apart, and, for files, with unchanged size and
				// date.
				if (syncRecord != dbRecord)
				{
					_changedSubject.OnNext(new PathChange
					{
						ChangeType = ChangeType.Conflict,
						Path = fileSystemObject.Path,
						TargetType = fileSystemObject.TargetType,
					});
					return Task.FromResult(true);
				}
			}

			// dbRecord is non-null here, so selection is judged from the stored record and not
			// from the file system object.
			if (!_selectiveSyncService.IsRecordSelected(dbRecord))
			{
				_changedSubject.OnNext(new PathChange
				{
					ChangeType = ChangeType.NotSelected,
					Path = fileSystemObject.Path,
					TargetType = fileSystemObject.TargetType,
				});
				return Task.FromResult(true);
			}

			// no change
			_changedSubject.OnNext(new PathChange
			{
				ChangeType = ChangeType.None,
				Path = fileSystemObject.Path,
				TargetType = fileSystemObject.TargetType,
			});
			return Task.FromResult(true);
		}

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the subject and the event only when called with true, as Dispose() does. The
        /// class has no finalizer, so the false path does nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _changedSubject?.Dispose();
                _event?.Dispose();
            }
        }
    }

    /// <summary>
    /// Describes one scan: its path and when it may start. Timestamp is fixed at construction, and
    /// setting StartDelay afterwards moves StartTime.
    /// </summary>
    public class FileScanRequest
    {
        public FileScanRequest(string path)
        {
            Path = path;
            Timestamp = DateTimeOffset.Now;
        }

        public DateTimeOffset Timestamp { get; }
        public TimeSpan StartDelay { get; set; }

        public DateTimeOffset StartTime => Timestamp + StartDelay;

        public string Path { get; }

        public bool Equals(FileScanRequest other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // string.Equals on two strings is ordinal and case-sensitive, so paths that differ
            // only in letter case count as different requests. Two null paths compare equal.
            return string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((FileScanRequest) obj);
        }

        public override int GetHashCode()
        {
            // A null Path hashes to 0, which matches Equals treating two null paths as equal.
            return Path?.GetHashCode() ?? 0;
        }
    }

    public class PathChange
    {
        public ChangeType ChangeType { get; set; }

        [CanBeNull]
        public string NodeId { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Static, so every PathChange reports the same source.
        /// </summary>
        public static EventSource EventSource => EventSource.FileSystemWalker;

        public TargetType TargetType { get; set; }

        /// <summary>
        /// For example, a Create on /docs/a.txt prints: path was Create "/docs/a.txt" (received
        /// from FileSystemWalker).
        /// </summary>
        public override string ToString() => $"path was {ChangeType} \"{Path}\" (received from {EventSource})";
    }
}
