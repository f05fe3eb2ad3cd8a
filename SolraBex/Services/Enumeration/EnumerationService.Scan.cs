using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;

using Database = Amazon.CloudDrive.Database.ManualUpload;
namespace Amazon.CloudDrive.Services.Enumeration
{
    public partial class EnumerationService
    {
        /// <summary>
        /// Do this in a quick turn around + first go before deep scan
        /// </summary>
        /// <param name="record"></param>
        /// <param name="nextUploadTime"></param>
        /// <returns></returns>
        public Task QuickScan([NotNull] IScheduleRecord record, [CanBeNull]DateTimeOffset? nextUploadTime = null)
        {
            // Overlapping scans are not refused here. This scan resets the schedule's cancellation
            // and claims the schedule anyway. The stopwatch starts at the call.
            if (record == null) throw new ArgumentNullException(nameof(record));
            
            Stopwatch stopWatch = Stopwatch.StartNew();
            async Task ScanAsync()
            {
                var message = $"Running QuickScan on schedule: {record.LocalPath} for {record.ContentFilter} to upload{(nextUploadTime.HasValue ? $" at {nextUploadTime}" : " immediately")}";
                _logger.Information(message);
                App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanStarted, Pivots.ScanSource.Enumeration, 1);

                WalkStats stats = null;
                try
                {
                    lock (_enumerationLock)
                    {
                        if (_enumerations.Contains(record.ScheduleId))
                        {
                            _logger.Information(
                                                $"Overlapping scan running on the same schedule: {record.LocalPath}. Cancelling all other scans...");
                            record.ResetCancellation();
                        }

                        _enumerations.Add(record.ScheduleId);
                        
                        // only show the start scan message when they are not paused. To start progress bar without uploading paused files
                        if (!nextUploadTime.HasValue || nextUploadTime <= DateTimeOffset.Now)
                            _eventService.Publish(new ScheduleEnumeratingStartEvent() {ScheduleId = record.ScheduleId});
                    }

                    // Walk throws on error
                    stats = Walk(record.LocalPath, record.DestinationNodeId, record.ContentFilter, record.Token, true,
                                       record, null, nextUploadTime);
                    // Records whose cloud copy changed are re-queued after the local walk. Their
                    // count is added to the persisted total.
                    var savedCount = await IdentifyRecordsChangedInCloud(record.LocalPath, record, record.Token, nextUploadTime).ConfigureAwait(continueOnCapturedContext: false);
                    stats.Add(null, savedCount);
                    // identify files enumerated on device
                    if (stats.PersistedCount == 0)
                    {
                        App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanEmpty, Pivots.ScanSource.Enumeration, 1);
                    }
                    else
                    {
                        Interlocked.Add(ref _backupRecordCreatedCount, stats.PersistedCount);
                    }

                    _logger.Information(
                                        $"Enumeration completed for schedule: {record.LocalPath}. Backed up {stats.PersistedCount} out of {stats.DiscoveredCount} files and folders");
                    App.AddHealthMetricWithPivot(HealthMetrics.Schedules.FilesScanned, Pivots.ScanSource.Enumeration, stats.PersistedCount);
                }
                catch (OperationCanceledException)
                {
                    _logger.Warning($"Cancellation was requested path {record.LocalPath}");
                }
                catch (Exception exception)
                {
                    _logger.Warning(exception,
                                    $"Not all children of schedule: {record.LocalPath} have been queued to be uploaded.");
                    record.RequestCancellation();
                }
                finally
                {
                    stopWatch.Stop();
                    App.AddHealthMetric(HealthMetrics.Schedules.EnumerationTime, stopWatch.ElapsedMilliseconds);
                    if (stopWatch.ElapsedMilliseconds > 0 && stats != null)
                    {
                        App.AddHealthMetric(HealthMetrics.Performance.FileSystemWalkingSpeed, (long)(stats.DiscoveredCount / (stopWatch.ElapsedMilliseconds / 1000d)));
                    }

                    lock (_enumerationLock)
                    {
                        _enumerations.Remove(record.ScheduleId);
                    }

                    _eventService.Publish(new ScheduleEnumeratingEndEvent() {ScheduleId = record.ScheduleId});
                }
            }

            return ScanAsync();
        }
        
        
        /// <summary>
        /// Enumerates files for intermittent issues, rename & missed watcher events, uses metrics
        /// It should run much longer intervals. This is because devices may run long and
        /// important cloud changes such as deletes are not well identified with this mech yet
        /// So it's more of a "backup than identification of deletes" use case when we discuss the metrics
        /// Plan to mitigate the cost with Node Consistency
        ///
        /// 1. Walk the fs and identify deltas
        /// 2. Grab the hash for new files and encode it into the DB Record so we know what the local state is
        /// so that we don't misidentify (cheaply). This way we use record consistency to track changes rather
        /// than focus on the classical hash mechanism that would be expensive, but we could think about that for
        /// meticulously enumerated files, only looking at the ones with changes
        /// 3. Delete records whose fso doesn't exist or if they changed type (file to folder and vice versa)
        /// </summary>
        /// <param name="fileSystemPath"></param>
        /// <param name="targetType"></param>
        /// <param name="scheduleRecord"></param>
        public async void ProcessFileEvent([NotNull] string fileSystemPath, TargetType targetType,
            [NotNull] IScheduleRecord scheduleRecord)
        {
            // async void: exceptions after the argument checks are caught inside. Callers cannot
            // await this method.
            if (fileSystemPath == null) throw new ArgumentNullException(nameof(fileSystemPath));
            if (scheduleRecord == null) throw new ArgumentNullException(nameof(scheduleRecord));
            
            _photoLibraryService.TryGetPhotoLibrary(fileSystemPath, out var photoLibrary);
            var isValid = IsValid(fileSystemPath, targetType,
                scheduleRecord.ContentFilter, photoLibrary?.Path);

            bool isChildOfPhotoLibrary = _photoLibraryService.IsPhotoLibraryPath(fileSystemPath);
            // Library paths are processed even when the filter rejects them, because IsValid
            // treats library folders as invalid.
            if (isValid || isChildOfPhotoLibrary)
            {
                var now = DateTimeOffset.Now;
                var nextUploadTime = scheduleRecord.GetNextUploadTime(now);
                int saved = 0;
                bool claimed = false;

                Stopwatch stopWatch = Stopwatch.StartNew();
                try
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanStarted, Pivots.ScanSource.FileEvent,
                        1);
                    lock (_enumerationLock)
                    {
                        // A file event during another scan is dropped. A quick scan is requested
                        // instead, because the running scan's data may not include this event.
                        if (_enumerations.Contains(scheduleRecord.ScheduleId))
                        {
                            _logger.Information(
                                $"Overlapping scan running on the same schedule: {scheduleRecord.LocalPath}. " +
                                $"Ignoring this file-event and requesting a quick-scan on the schedule...");
                            scheduleRecord.ResetCancellation();

                            // Add a quirk here... for overlapping scans that are in flight
                            // there is a small chance the DB isn't up to date with the current event
                            // So we do a quick-scan instead to make it up to date...
                            _needsRequeueSubject?.OnNext(
                                new BackupScanRequest(scheduleRecord, BackupScanType.QuickScan));
                            // finally still runs on this return but leaves the schedule claim
                            // owned by the other scan.
                            return;
                        }

                        _enumerations.Add(scheduleRecord.ScheduleId);
                        claimed = true;
                        if (nextUploadTime <= now)
                        {
                            // only show the start scan message when they are not paused. To start progress bar without uploading paused files
                            _eventService.Publish(new ScheduleEnumeratingStartEvent()
                                                      {ScheduleId = scheduleRecord.ScheduleId});
                        }
                    }

                    // Only the changed path is walked. Its batch is checked against every record
                    // for the schedule.
                    var walkedFsos = await _fileSystemWalker.Walk(fileSystemPath).ConfigureAwait(continueOnCapturedContext: false);
                    if (walkedFsos.Any())
                    {
                        saved = RunDatabaseOperations(walkedFsos, scheduleRecord.LocalPath,
                            scheduleRecord.DestinationNodeId, scheduleRecord.ContentFilter, scheduleRecord.Token,
                            _autoSaveDatabase.GetRecordsForScheduleId(scheduleRecord.ScheduleId),
                            scheduleRecord, photoLibrary?.Path, nextUploadTime);
                    }

                    if (saved == 0)
                    {
                        App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanEmpty,
                            Pivots.ScanSource.FileEvent, 1);
                    }
                    else
                    {
                        Interlocked.Add(ref _backupRecordCreatedCount, saved);
                    }

                    App.AddHealthMetricWithPivot(HealthMetrics.Schedules.FilesScanned,
                        Pivots.ScanSource.FileEvent, saved);
                }
                catch (OperationCanceledException oce)
                {
                    _logger.Warning(oce,$"Cancellation was requested path {scheduleRecord.LocalPath} ");
                }
                catch (Exception exception)
                {
                    _logger.Warning(exception,
                        $"Unable to process File event for path:{fileSystemPath} | TargetType:{targetType}");
                }
                finally
                {
                    stopWatch.Stop();
                    // Here the speed is measured in saved rows, not discovered items.
                    if (stopWatch.ElapsedMilliseconds > 0 && saved > 0)
                    {
                        App.AddHealthMetric(HealthMetrics.Performance.FileSystemWalkingSpeed, (long)(saved / (stopWatch.ElapsedMilliseconds / 1000d)));
                    }
                    lock (_enumerationLock)
                    {
                        if (claimed)
                            _enumerations.Remove(scheduleRecord.ScheduleId);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this instance is enumerating for any schedule.
        /// </summary>
        public bool IsAnyScheduleEnumerating
        {
            get
            {
                lock (_enumerationLock)
                {
                    return _enumerations.Any();
                }
            }
        }


        /// <summary>
        /// Only cancels a schedule that is being scanned. The claim stays until the scan's own
        /// finally releases it, so a scan asked for meanwhile still sees the overlap.
        /// </summary>
        public Task CancelScheduleEnumeration([NotNull] IScheduleRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            lock (_enumerationLock)
            {
                if (_enumerations.Contains(record.ScheduleId))
                {
                    record.RequestCancellation();
                }
                else
                {
                    return Task.CompletedTask;
                }
            }

            return Task.CompletedTask;
        }
    }
}
