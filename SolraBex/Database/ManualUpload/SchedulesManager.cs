/*
 * Keeps an in-memory cache of schedule records in front of the schedules database, indexed both by
 * schedule id and by local path, and publishes a ScheduleChangedEvent when schedules are created,
 * modified or deleted. The constructor loads every stored schedule once; after that, mutating
 * methods edit the shared record objects in place, mostly under _lock, then write the change
 * through to ISchedulesDatabase and, where uploads are affected, to IManualUploadDatabase. Both
 * dictionaries hold the same objects, so a field set through one index shows through the other,
 * and ListSchedules hands out those live objects in a fresh list. Database writes run outside the
 * lock, so the cache may already hold a change whose write returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public class SchedulesManager : ISchedulesManager
    {
        /// <summary>
        /// Same objects as _scheduleRecordsById, keyed by LocalPath with the default ordinal,
        /// case-sensitive string comparer; used only for exact-path lookups.
        /// </summary>
        private readonly IDictionary<string, IScheduleRecord> _scheduleRecordsByPath;
        /// <summary>
        /// Primary index and the source of ListSchedules; a schedule counts as cached when its id
        /// is here.
        /// </summary>
        private readonly IDictionary<string, IScheduleRecord> _scheduleRecordsById;
        /// <summary>
        /// Guards both dictionaries and most in-place edits of cached records.
        /// </summary>
        private readonly object _lock;
        private readonly ISchedulesDatabase _schedulesDatabase;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IEventService _eventService;
        private readonly IExternalDriveService _externalDriveService;

        public SchedulesManager(ISchedulesDatabase schedulesDatabase, IManualUploadDatabase manualUploadDatabase, IEventService eventService, IExternalDriveService externalDriveService)
        {
            if (schedulesDatabase == null) throw new ArgumentNullException(nameof(schedulesDatabase));
            if (manualUploadDatabase == null) throw new ArgumentNullException(nameof(manualUploadDatabase));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (externalDriveService == null) throw new ArgumentNullException(nameof(externalDriveService));


            _lock = new object();
            _schedulesDatabase = schedulesDatabase;
            _manualUploadDatabase = manualUploadDatabase;

            _eventService = eventService;
            _externalDriveService = externalDriveService;

            IEnumerable<IScheduleRecord> schedules = _schedulesDatabase.GetAllSchedules();
            _scheduleRecordsByPath = new Dictionary<string, IScheduleRecord>();
            _scheduleRecordsById = new Dictionary<string, IScheduleRecord>();

            // If two stored schedules share a LocalPath, the later one takes the path entry while
            // both stay in the id index.
            foreach (IScheduleRecord schedule in schedules)
            {
                _scheduleRecordsByPath[schedule.LocalPath] = schedule;
                _scheduleRecordsById[schedule.ScheduleId] = schedule;
            }
        }

        /// <summary>
        /// A filter left null, or an empty string, is skipped; the record passes only if it meets
        /// every other one. A record scanned exactly at maxLastQuickScanTime passes, one scanned a
        /// second later fails; skipNonRetriableErrors false acts like null.
        /// </summary>
        private static bool FilterRecords(IScheduleRecord record, bool? isPaused = null, string driveIdentifier = null, DateTimeOffset? maxLastQuickScanTime = null, DateTimeOffset? maxLastDeepScanTime = null, string pathBeginning = null, bool? skipNonRetriableErrors = null)
        {
            if (isPaused != null && record.IsPaused != isPaused.Value)
                return false;

            if (!string.IsNullOrEmpty(driveIdentifier) && record.DriveIdentifier != driveIdentifier)
                return false;

            if (maxLastQuickScanTime != null && record.LastScanTime > maxLastQuickScanTime.Value)
                return false;

            if (maxLastDeepScanTime != null && record.LastDeepScanTime > maxLastDeepScanTime.Value)
                return false;

            if (skipNonRetriableErrors != null && skipNonRetriableErrors.Value == true && !record.ErrorCode.IsRetriable())
                return false;

            // The prefix test is ordinal and so case-sensitive: "/Volumes/A" matches itself and
            // "/Volumes/A/x", not "/Volumes/ABC".
            return string.IsNullOrEmpty(pathBeginning) || record.LocalPath.IsPathChildOf(pathBeginning);
        }

        /// <summary>
        /// A null count takes every match and 0 takes none; results follow the dictionary's order,
        /// not any sort.
        /// </summary>
        public IEnumerable<IScheduleRecord> ListSchedules(bool? isPaused = null, string driveIdentifier = null, int? count = null, DateTimeOffset? maxLastQuickScanTime = null, DateTimeOffset? maxLastDeepScanTime = null, string pathBeginning = null, bool? skipNonRetriableErrors = null)
        {
            IEnumerable<IScheduleRecord> records;
            lock (_lock)
            {
                var filteredRecords = _scheduleRecordsById.Values.Where(rec => FilterRecords(rec, isPaused, driveIdentifier, maxLastQuickScanTime, maxLastDeepScanTime, pathBeginning, skipNonRetriableErrors));

                records = filteredRecords.Take(count ?? _scheduleRecordsById.Count);

                records = records.ToList(); // Materialize the list while holding the lock.
            }

            return records ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.IScheduleRecord> Amazon.CloudDrive.Database.ManualUpload.SchedulesManager::ListSchedules(System.Nullable`1<System.Boolean>,System.String,System.Nullable`1<System.Int32>,System.Nullable`1<System.DateTimeOffset>,System.Nullable`1<System.DateTimeOffset>,System.String,System.Nullable`1<System.Boolean>)' is null.");
        }

        /// <summary>
        /// The error code is written onto the passed object before the lookup; a record is treated
        /// as existing only when the cached entry with its id also has the same DriveIdentifier,
        /// otherwise it takes the create path and is inserted.
        /// </summary>
        public bool SaveScheduleRecord(IScheduleRecord record, ScheduleError error = ScheduleError.None)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            bool alreadyExists = false;
            lock (_lock)
            {
                // The cast throws InvalidCastException for records without IMutableScheduleRecord,
                // and it edits the caller's object itself, not a copy.
                var recordClone = (IMutableScheduleRecord)record;
                recordClone.ErrorCode = error;

                alreadyExists = _scheduleRecordsById.TryGetValue(record.ScheduleId, out IScheduleRecord result) && result.DriveIdentifier == record.DriveIdentifier;

                if (alreadyExists)
                {
                    if (record.ScheduleId != result.ScheduleId) return false;

                    _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
                }
                else
                {
                    // Cached before its drive identifier is resolved; because the cache holds this
                    // same object, the assignment below is seen there too.
                    AddRecord(record);

                    var details = _externalDriveService.GetDetails(record.LocalPath);
                    // When no drive details are found for the path, DriveIdentifier becomes null.
                    recordClone.DriveIdentifier = details?.ExternalDriveIdentifier;
                    _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Create));
                }
            }

            // Three error codes count as soft errors and ExternalDriveMissing as hard; any other
            // code records no metric.
            switch (record.ErrorCode)
            {

                case ScheduleError.LocalFolderNotFound:
                case ScheduleError.DestinationNodeNotAvailable:
                case ScheduleError.NameConflict:
                    App.AddBusinessMetric(BusinessMetrics.NumOfSoftError, 1);
                    break;
                case ScheduleError.ExternalDriveMissing:
                    App.AddBusinessMetric(BusinessMetrics.NumOfHardError, 1);
                    break;
            }

            // alreadyExists selects UPDATE over INSERT; the cache and events have already changed
            // whatever this returns.
            return _schedulesDatabase.SaveScheduleRecord(record, alreadyExists);
        }

        public bool DeleteScheduleRecord(IScheduleRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // Cache removal, event and upload cleanup all happen before the row is deleted, so
            // they occur even if the delete then returns false.
            RemoveRecord(record);
            _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Delete));
            _manualUploadDatabase.CleanupBackupAndUploadsTableForSchedule(record.ScheduleId);

            return _schedulesDatabase.DeleteScheduleRecord(record);
        }

        public void UpdateSchedulePauseState(IScheduleRecord record, bool pause)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            lock (_lock)
            {
                var clone = (IMutableScheduleRecord)record;
                clone.IsPaused = pause;
            }

            // The database result is not checked; the cached flag is already set.
            _schedulesDatabase.UpdateSchedulePauseState(record, pause);

            if (pause)
            {
                // On pause, the schedule's uploads are suspended and its non-finalized items moved
                // back to waiting before listeners hear of the suspension; unpausing publishes
                // only the Modify event.
                _manualUploadDatabase.SuspendUploadsForSchedule(record.ScheduleId);
                _manualUploadDatabase.ResetNonFinalizedToWaiting(record.ScheduleId);
                _eventService.Publish(new ScheduleSuspendedEvent { ScheduleId = record.ScheduleId });
            }

            _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
        }

        public bool UpdateSchedulesPauseState(bool pause)
        {
            // All rows are written first; the pause side effects below run whatever this returns.
            bool results = _schedulesDatabase.UpdateSchedulesPauseState(pause);

            if (pause)
            {
                _manualUploadDatabase.SuspendAllUploads();
                _manualUploadDatabase.ResetNonFinalizedToWaiting(null);
                _manualUploadDatabase.CancelPendingUpload();
            }

            if (results)
            {
                // Only runs when a row changed, and only schedules whose error code counts as
                // retriable get their cached flag set and events published; unlike the
                // single-schedule method, these edits are made outside _lock.
                var schedules = ListSchedules(skipNonRetriableErrors: true);
                foreach (var schedule in schedules)
                {
                    var clone = (IMutableScheduleRecord)schedule;
                    clone.IsPaused = pause;

                    _eventService.Publish(new ScheduleChangedEvent(schedule, ScheduleChangeType.Modify));

                    if (pause)
                    {
                        _eventService.Publish(new ScheduleSuspendedEvent { ScheduleId = schedule.ScheduleId });
                    }
                }
            }

            return results;
        }

        public void UpdateExternalDrivePath(IScheduleRecord record, DriveDetails driveDetails)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (driveDetails == null) throw new ArgumentNullException(nameof(driveDetails));

            var oldPath = record.LocalPath;

            // Where Path.VolumeSeparatorChar is '/', "/Volumes/Old/Photos" splits into "",
            // "Volumes", "Old", "Photos", so index 2 is replaced by the new volume label, giving
            // "/Volumes/New/Photos"; a path with fewer than three segments throws
            // IndexOutOfRangeException.
            var splitPath = oldPath.Split(Path.VolumeSeparatorChar);
            splitPath[2] = driveDetails.VolumeLabel;
            var newPath = PathEx.JoinPathSegmentsBySeparator(splitPath);

            lock (_lock)
            {
                var recordClone = (IMutableScheduleRecord)record;
                recordClone.LocalPath = newPath;
                // The id index holds the same object, so only the path key needs moving.
                _scheduleRecordsByPath.Remove(oldPath);
                _scheduleRecordsByPath[newPath] = record;
            }

            // The uploads table is updated before the schedules table, then listeners are told.
            _manualUploadDatabase.UpdateExternalDrivePath(record.ScheduleId, oldPath, newPath);
            _schedulesDatabase.UpdateExternalDrivePath(record.ScheduleId, oldPath, newPath);
            _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
        }

        public void UpdateExternalDriveIdentifier(string oldExternalDriveId, string newExternalDriveId)
        {
            if (oldExternalDriveId == null) throw new ArgumentNullException(nameof(oldExternalDriveId));
            if (newExternalDriveId == null) throw new ArgumentNullException(nameof(newExternalDriveId));

            // Nulls throw but empty strings return silently with nothing changed.
            if (string.IsNullOrEmpty(oldExternalDriveId) || string.IsNullOrEmpty(newExternalDriveId))
            {
                return;
            }

            // The snapshot is taken first; the edits then happen under the lock, and the database
            // update matches the same exact identifier string.
            IEnumerable<IScheduleRecord> records = ListSchedules(driveIdentifier: oldExternalDriveId);

            lock (_lock)
            {
                foreach (var record in records)
                {
                    var recordClone = (IMutableScheduleRecord)record;
                    recordClone.DriveIdentifier = newExternalDriveId;
                    _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
                }
            }

            _schedulesDatabase.UpdateExternalDriveIdentifier(oldExternalDriveId, newExternalDriveId);
        }

        public void AddExternalDriveIdentifier(string externalDriveId, string startingPath)
        {
            if (externalDriveId == null) throw new ArgumentNullException(nameof(externalDriveId));
            if (startingPath == null) throw new ArgumentNullException(nameof(startingPath));

            if (string.IsNullOrEmpty(externalDriveId))
            {
                return;
            }

            // driveIdentifier null means no drive filter, so every schedule under startingPath is
            // relabelled, including ones already carrying another identifier; an empty
            // startingPath matches all schedules.
            var records = ListSchedules(driveIdentifier: null, pathBeginning: startingPath);

            lock (_lock)
            {
                foreach (var record in records)
                {
                    var recordClone = (IMutableScheduleRecord)record;
                    recordClone.DriveIdentifier = externalDriveId;
                    _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
                }
            }

            // records is already a list from ListSchedules; ToList hands the database its own
            // copy.
            _schedulesDatabase.AddExternalDriveIdentifier(records.ToList(), externalDriveId);
        }

        [CanBeNull]
        public IScheduleRecord GetScheduleRecordById(string scheduleId)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
            lock (_lock)
            {
                // Returns null when the id is not cached.
                _scheduleRecordsById.TryGetValue(scheduleId, out IScheduleRecord result);
                return result;
            }
        }

        [CanBeNull]
        public IScheduleRecord GetScheduleRecordByPath(string localPath)
        {
            if (localPath == null) throw new ArgumentNullException(nameof(localPath));
            lock (_lock)
            {
                // Exact, case-sensitive key match; returns null when the path is not cached.
                _scheduleRecordsByPath.TryGetValue(localPath, out IScheduleRecord result);
                return result;
            }
        }

        private void RemoveRecord(IScheduleRecord record)
        {
            lock (_lock)
            {
                if (_scheduleRecordsById.TryGetValue(record.ScheduleId, out IScheduleRecord result))
                {
                    // Cancellation is requested on the cached object, and the path key is taken
                    // from the passed record's LocalPath.
                    result.RequestCancellation();
                    _scheduleRecordsByPath.Remove(record.LocalPath);
                    _scheduleRecordsById.Remove(record.ScheduleId);
                }
            }
        }

        private void AddRecord(IScheduleRecord record)
        {
            // Records that are null or have no LocalPath are skipped silently; existing keys are
            // overwritten.
            if (record != null && record.LocalPath != null)
            {
                lock (_lock)
                {
                    _scheduleRecordsByPath[record.LocalPath] = record;
                    _scheduleRecordsById[record.ScheduleId] = record;
                }
            }
        }
    }
}
