using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.Schedules;
using Database = Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.Enumeration
{
    public partial class EnumerationService
    {
        /// <summary>
        /// Builds the pending upload row for one walked object. The upload type is decided in
        /// priority order: anything from a photo library (a PhotoLibraryFileSystemObject, or an
        /// explicit photoLibraryPath) is PhotosImport, even if the schedule asks for dedupe. Only
        /// otherwise does a PhotosAndVideos dedupe schedule give Deduped. With no schedule record
        /// the row falls back to the manual-upload schedule id and is never suspended.
        /// </summary>
        private static UploadRecord GetUploadRecord(string rootDirPath, 
            IFileSystemObject fileSystemObject, 
            string destinationNodeId,
            IScheduleRecord record = null,
            string photoLibraryPath = null,
            DateTimeOffset? nextRetry = null,
            RetryReason retryReason = RetryReason.None,
            string precomputedMd5 = null)
        {
            var uploadType = UploadType.Normal;
            var photoLibraryFileSystemObject = fileSystemObject as PhotoLibraryFileSystemObject;
            // Either signal is enough, because a file event inside a library can arrive as a plain
            // object with only the library path supplied.
            if (photoLibraryFileSystemObject != null || photoLibraryPath != null)
            {
                uploadType = UploadType.PhotosImport;
            }
            else if (record?.DeduplicateOptions == DeduplicateOptions.PhotosAndVideos)
            {
                uploadType = UploadType.Deduped;
            }
            
            
            // A paused schedule still gets its rows, but they are marked as suspended by the user,
            // so they wait instead of uploading.
            return new UploadRecord
                {
                    Path = fileSystemObject.Path,
                    EditedPath = photoLibraryFileSystemObject?.EditedFilePath,
                    UploadRootPath = rootDirPath,
                    TargetType = fileSystemObject.TargetType == TargetType.File ? TargetType.File : TargetType.Folder,
                    Size = fileSystemObject.Size,
                    CreatedDate = fileSystemObject.CreatedDate,
                    ModifiedDate = fileSystemObject.ModifiedDate,
                    DestinationNodeId = destinationNodeId,
                    ScheduleId = record?.ScheduleId ?? Constants.ManualUploadDefaultScheduleId,
                    UploadType = uploadType,
                    PhotoLibraryPath = photoLibraryPath ?? photoLibraryFileSystemObject?.PhotoLibraryPath,
                    NextRetry = nextRetry,
                    RetryReason = retryReason,
                    PrecomputedMd5 = precomputedMd5,
                    ContentType = MimeMapping.GetContentType(fileSystemObject),
                    SuspendedReason = record != null && record.IsPaused ? UploadSuspendedReason.SchedulePaused : UploadSuspendedReason.None
                };
        }

        /// <summary>
        /// Drops entries whose walk failed, because those go through IdentifyAndSaveErrors. Also
        /// drops null objects and entries rejected by IsValid. The result is lazy, so every
        /// enumeration of it re-runs the filter.
        /// </summary>
        private static IEnumerable<WalkedFileSystemObject> ApplyFilters(
            IEnumerable<WalkedFileSystemObject> walkedFileSystemObjects,
            ContentFilter filter)
        {
            return walkedFileSystemObjects
                .Where(wFso => wFso.Exception == null && wFso?.FileSystemObject != null &&
                               IsValid(wFso.FileSystemObject.Path, wFso.FileSystemObject.TargetType, filter,
                                   (wFso.FileSystemObject as PhotoLibraryFileSystemObject)?.PhotoLibraryPath));
        }

        /// <summary>
        /// For a file, the answer depends only on the content filter. A folder passes unless it is
        /// inside the given photo library. An Unknown target is always rejected, and any other
        /// target type throws.
        /// </summary>
        private static bool IsValid(string fsoPath, TargetType targetType, ContentFilter filter,
            string photoLibraryPath)
        {
            // Ignore APPLE PHOTO LIBRARIES!  We do this implicitly beacuse it's a content-based filter, but since
            // the path here is a folder we need to explicitly ignore it here...
            bool IsFolderPartOfPhotoLibrary(string folderPath) =>
                !string.IsNullOrEmpty(photoLibraryPath) && folderPath.IsPathChildOf(photoLibraryPath);

            // The switch matches exact values only. Photos and PhotosAndVideo are handled there,
            // Everything (= PhotosAndVideo | Other) passes everything, and any other combination
            // throws NotImplementedException.
            bool DoesFilePassContentFilterCheck(string filePath, ContentFilter contentFilter)
            {
                switch (contentFilter)
                {
                    case ContentFilter.Photos:
                        return filePath.IsImageType();
                    case ContentFilter.PhotosAndVideo:
                        return filePath.IsImageType() || filePath.IsVideoType();
                }

                if (contentFilter == ContentFilter.Everything)
                    return true;

                throw new NotImplementedException("Need to Implement This Filter - " + contentFilter);
            }

            // Clearing Other turns the manual-upload filter PhotosAndVideo | Other back into
            // plain PhotosAndVideo, which the switch accepts. This clearing only happens for photo
            // library content.
            var tempNoPhotoLibraryContentFilter =
                filter & ~(ContentFilter.Other); // If we are importing a photo library, there's no RAW files
            if (!string.IsNullOrEmpty(photoLibraryPath)) filter = tempNoPhotoLibraryContentFilter;
            switch (targetType)
            {
                case TargetType.File:
                    return DoesFilePassContentFilterCheck(fsoPath, filter);
                case TargetType.Folder:
                    return !IsFolderPartOfPhotoLibrary(fsoPath);
                case TargetType.Unknown:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(targetType), targetType, null);
            }
        }

        /// <summary>
        /// Processes one batch of walked objects and returns the number of rows saved. Errors are
        /// saved first, for both modes. After that, a null scheduleRecord means a one-time upload,
        /// where every filtered object becomes a new upload row. A schedule requires
        /// autoSaveRecords, or this throws. autoSaveRecords is always the full record set for the
        /// schedule, not only this batch.
        /// </summary>
        private int RunDatabaseOperations(IEnumerable<WalkedFileSystemObject> walkedFsos,
            string rootPath,
            string destinationNodeId, 
            ContentFilter contentFilter,
            CancellationToken cancellationToken,
            IEnumerable<IAutoSaveRecord> autoSaveRecords = null,
            IScheduleRecord scheduleRecord = null,
            string photoLibraryPath = null,
            DateTimeOffset? nextUploadTime = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var filteredWalkedFsos = ApplyFilters(walkedFsos, contentFilter);

            var failedWfsos = walkedFsos.Where(wfso => wfso.Exception != null);
            // Keys are normalized without a trailing slash so they match walked paths.
            // ToDictionary throws if two records normalize to the same path.
            var dbRecordsDict = autoSaveRecords?.ToDictionary(asr => asr.Path.NormalizePathWithoutTrailingSlash(), asr => asr);
            IdentifyAndSaveErrors(failedWfsos, dbRecordsDict, cancellationToken, scheduleRecord, destinationNodeId);

            int saveCount = 0;
            // This is the basic code path and is used to process "one time" backups.  For this case the
            // schedule record will be null
            if (scheduleRecord == null)
            {
                var records = filteredWalkedFsos.Select(x => GetUploadRecord(rootPath, x.FileSystemObject, destinationNodeId, scheduleRecord, photoLibraryPath));
                saveCount = _manualUploadDatabase.SaveUploadRecord(records.ToList());
            }
            else // Done in the schedule based manner
            {
                if (scheduleRecord != null && autoSaveRecords != null)
                {
                    // Keyed by the raw object path. This throws on duplicate paths within one
                    // batch. The keys must already be in the same normalized form as
                    // dbRecordsDict, otherwise creates and modifications will not match up.
                    var fsosDict = filteredWalkedFsos.ToDictionary(fso => fso.FileSystemObject.Path, fso => fso);

                    var upRecordsToSave = new List<UploadRecord>();
                    var asrRecords = new List<AutoSaveRecord>();

                    // Identify Creates
                    IdentifyCreates(upRecordsToSave, asrRecords, fsosDict, dbRecordsDict, scheduleRecord,
                                    cancellationToken, photoLibraryPath, nextUploadTime);
                    // Identify Modifications
                    IdentifyModifications(upRecordsToSave, asrRecords, fsosDict, dbRecordsDict, scheduleRecord,
                                          cancellationToken, photoLibraryPath, nextUploadTime);
                    // Identify changed content
                    IdentifyOutOfSyncRecords(asrRecords, autoSaveRecords, cancellationToken);
                    // Commit the changes
                    if (upRecordsToSave.Any() || asrRecords.Any())
                    {
                        saveCount = _autoSaveDatabase.SaveAutoSaveRecords(upRecordsToSave, asrRecords);
                    }
                }
                else
                {
                    // Unreachable as written, because scheduleRecord is non-null here. It fires
                    // only when autoSaveRecords is null.
                    throw new InvalidOperationException(
                              "Scanner failed to identify creates or modifications due to incomplete information");
                }
            }
            return saveCount;
        }

        /// <summary>
        /// Identifies the newly added backed-up content and adds them to the the input list for further upload
        /// </summary>
        /// <param name="newUploadRecords">input list to be populated with new content for creation</param>
        /// <param name="newAutoSaveRecords"></param>
        /// <param name="fsosDict">filesystem content dictionary easily accesed by path</param>
        /// <param name="dbRecordsDict">auto-save records loaded from the database specifically accessed by path</param>
        /// <param name="scheduleRecord"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="photoLibraryPath"></param>
        /// <param name="nextUploadTime"></param>
        private void IdentifyCreates(List<UploadRecord> newUploadRecords,
                                     List<AutoSaveRecord> newAutoSaveRecords,
                                     IDictionary<string, WalkedFileSystemObject> fsosDict,
                                     IDictionary<string, IAutoSaveRecord> dbRecordsDict,
                                     IScheduleRecord scheduleRecord,
                                     CancellationToken cancellationToken,
                                     string photoLibraryPath = null,
                                     DateTimeOffset? nextUploadTime = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A path in this batch with no database row counts as new. Because dbRecordsDict holds
            // the whole schedule, anything already recorded is never re-created.
            var newFsos = fsosDict.Keys.Except(dbRecordsDict.Keys);
            
            foreach (var path in newFsos)
            {
                cancellationToken.ThrowIfCancellationRequested();
                SystemFileIdentifier sfi = null;
                if (fsosDict.TryGetValue(path, out WalkedFileSystemObject walked))
                {
                    if (walked?.FileSystemObject != null)
                    {
                        sfi = _systemFileIdentifier.GetFileIdFromPath(walked.FileSystemObject.TargetType,
                                                                      walked.FileSystemObject.Path);
                    }
                }
                
                // An object whose system file id cannot be resolved is skipped entirely. It will
                // be seen as new again on the next scan.
                if (sfi != null)
                {
                    var uploadRecord = GetUploadRecord(scheduleRecord.LocalPath, walked.FileSystemObject,
                                                       scheduleRecord.DestinationNodeId, scheduleRecord,
                                                       photoLibraryPath, nextUploadTime, nextUploadTime == null ? RetryReason.None : RetryReason.DeferredUploads);
                    newUploadRecords.Add(uploadRecord);
                    newAutoSaveRecords.Add(new AutoSaveRecord(uploadRecord, scheduleRecord.LocalPath, sfi));
                }
            }
        }

        /// <summary>
        /// Identifies what's been modified in the file system since the last time we successfully backed it up,
        /// based on the auto saved database records.  For the corresponding fso with changes, we update the
        /// corresponding auto saved DB record as well as the manual upload (files needing upload) record
        /// </summary>
        /// <param name="dbRecordsDict">auto save records keyed by path</param>
        /// <param name="scheduleRecord">The backup schedule we are syncing</param>
        /// <param name="cancellationToken"></param>
        /// <param name="fsosDict">walked file system objects dictionary keyed by path</param>
        /// <param name="changedUploadRecords">list of records to populae with changed upload records (from above)</param>
        /// <param name="changedAutoSaveRecords">list of records to be populated with changed auto save records</param>
        /// <param name="photoLibraryPath"></param>
        /// <param name="nextUploadTime"></param>
        private void IdentifyModifications(
            List<UploadRecord> changedUploadRecords,
            List<AutoSaveRecord> changedAutoSaveRecords,
            IDictionary<string, WalkedFileSystemObject> fsosDict,
            IDictionary<string, IAutoSaveRecord> dbRecordsDict, IScheduleRecord scheduleRecord,
            CancellationToken cancellationToken, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only paths present both on disk in this batch and in the database are checked for
            // changes.
            var intersectPaths = fsosDict.Keys.Intersect(dbRecordsDict.Keys);
            
            // Telemetry tracking for how we are detecting changes
            IDictionary<string, long> changesMap = null;
            IDictionary<string, long> ignoredChangesMap = null;
            long noChangeCount = 0;

            foreach (var path in intersectPaths)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                dbRecordsDict.TryGetValue(path, out IAutoSaveRecord dbRecord);
                fsosDict.TryGetValue(path, out WalkedFileSystemObject walked);
                // The cast assumes database rows are AutoSaveRecord instances. asr is dereferenced
                // below without a null check.
                var asr = dbRecord as AutoSaveRecord; 
                if (dbRecord != null)
                {
                    if (walked?.FileSystemObject != null)
                    {
                        var photoFso = walked.FileSystemObject as PhotoLibraryFileSystemObject;
                        // For an edited library photo, the change check is skipped until the
                        // edited file exists on disk.
                        if (photoFso == null || photoFso.EditedFilePath == null || _fileSystem.Exists(photoFso.EditedFilePath))
                        {
                            var systemFileId = _systemFileIdentifier.GetFileIdFromPath(walked.FileSystemObject.TargetType,
                                                                                    walked.FileSystemObject.Path);

                            // Cascading logic to determine change
                            var changeIndicator = _backupFileChangeDetector.DetectChanges(dbRecord,
                                walked.FileSystemObject, systemFileId);

                            UploadRecord uploadRecord;
                            string fileId;
                            var hasCurrentChanged = _backupFileChangeDetector.HasChanged(changeIndicator,
                                BackupScanType.QuickScan);
                            // There are three outcomes. An actionable change re-queues an upload.
                            // A change the detector chooses to ignore only refreshes the stored
                            // size, date and id, so it is not reported again. No change just adds
                            // to the count. Folders with no change are not counted.
                            if (hasCurrentChanged)
                            {
                                _logger.Information($"Quick Scan found an actionable change: {changeIndicator} | Path: {walked.FileSystemObject.Path}");
                                
                                changesMap ??= new Dictionary<string, long>();
                                foreach (var indicator in changeIndicator.SetFlagsToList())
                                {
                                    changesMap.IncrementKey(indicator.ToString());
                                }
 
                                uploadRecord = GetUploadRecord(scheduleRecord.LocalPath, walked.FileSystemObject,
                                    scheduleRecord.DestinationNodeId,
                                    scheduleRecord, photoLibraryPath, nextUploadTime, nextUploadTime == null ? RetryReason.None : RetryReason.DeferredUploads);
                                
                                // Process modifications
                                fileId = systemFileId?.ToString();

                                // We handle Item Rename on Icloud here where we don't see updated NodeId in Get Changes
                                if (fileId != asr.FileId) asr.NodeId = null;
                                else asr.NodeId = dbRecord.NodeId;

                                asr.FileId = fileId;
                                asr.ModifiedDate = walked.FileSystemObject.ModifiedDate;
                                asr.Size = walked.FileSystemObject.Size;
                                // The auto-save row copies the new upload row's status, so the two
                                // databases agree on this item.
                                asr.Status = uploadRecord.Status;
                                asr.StatusChanged = uploadRecord.StatusChanged;
                                
                                changedAutoSaveRecords.Add(asr);
                                changedUploadRecords.Add(uploadRecord);
                            }
                            else if (! changeIndicator.IsChangeIndicatorNone())
                            {
                                // if the 'hasChanged' logic above thinks we should ignore the change, then just update the record
                                // if there was a change but we ignored it
                                ignoredChangesMap ??= new Dictionary<string, long>();
                                foreach (var indicator in changeIndicator.SetFlagsToList())
                                {
                                    ignoredChangesMap.IncrementKey(indicator.ToString());
                                }
                                
                                asr.Size = walked.FileSystemObject.Size;
                                asr.ModifiedDate = walked.FileSystemObject.ModifiedDate;
                                asr.FileId = systemFileId?.ToString();
                                changedAutoSaveRecords.Add(asr);
                            }
                            else if (walked.FileSystemObject.TargetType == TargetType.File // or it just hasn't changed
                                     && changeIndicator.IsChangeIndicatorNone())
                            {
                                noChangeCount++;
                            }
                        }
                    }
                }
            }
            
            // Record metrics for how we detect changes in file system
            if (noChangeCount > 0)
            {
                App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.QuickScanNoChanges, noChangeCount);
            }
            if (changesMap != null && changesMap.Any())
            {
                App.AddHealthMetric("QuickScanChangesDetected", changesMap);
            }
            if (ignoredChangesMap != null && ignoredChangesMap.Any())
            {
                App.AddHealthMetric("QuickScanChangesIgnored", ignoredChangesMap);
            }
        }

        /// <summary>
        /// Repairs auto-save rows whose linked upload row has drifted, and copies the upload row's
        /// state into them. This runs once per batch over the whole schedule, so each batch does
        /// one database lookup per record.
        /// </summary>
        private void IdentifyOutOfSyncRecords(List<AutoSaveRecord> changedAutoSaveRecords,
                                         IEnumerable<IAutoSaveRecord> autoSaveRecords, CancellationToken cancellationToken)
        {
            bool IsOutOfSync(UploadRecord uploadRecord, AutoSaveRecord autoSaveRecord) => !uploadRecord.Equals(autoSaveRecord);

            var outOfSyncRecordsCount = 0;
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var autoSaveRecord in autoSaveRecords)
            {
                var asr = autoSaveRecord as AutoSaveRecord;
                var uploadRecord = _manualUploadDatabase.GetUploadRecordByBackupId(autoSaveRecord.Id);
                // Records already changed in this pass are left alone, so the fresh state is not
                // overwritten by the stale upload row.
                if (uploadRecord != null && !changedAutoSaveRecords.Contains(asr) && IsOutOfSync(uploadRecord, asr))
                {
                    asr.SyncWith(uploadRecord);
                    changedAutoSaveRecords.Add(asr);
                    outOfSyncRecordsCount++;
                }
            }
            
            // Reported even when the count is 0.
            App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.QuickScanOutOfSyncContent,
                                outOfSyncRecordsCount);
        }

        // Check for the delta of deleted files and clean up resources since there are no more in the file system
        private void IdentifyDeletes(
            List<AutoSaveRecord> asrToDelete,
            IEnumerable<string> walkedFsos,
            IDictionary<string, AutoSaveRecord> dbRecordsDict, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Database paths that were not walked count as deleted. walkedFsos must hold every
            // path from the full walk, not just one batch, or live files would be deleted.
            var deletedFsos = dbRecordsDict.Keys.Except(walkedFsos);
            foreach (var path in deletedFsos)
            {
                cancellationToken.ThrowIfCancellationRequested();
                AutoSaveRecord dbRecord;
                // Non-library content is deleted just by being absent from the walk. Library
                // content is deleted only if it is also missing on disk, because the walk can omit
                // library items that still exist.
                if (!_photoLibraryService.IsPhotoLibraryContent(path, out string _) || !_fileSystem.Exists(path))
                {
                    //This is a deleted file that is no longer found in its corresponding photo library
                    //or it is not a photo library content and hasn't been deleted
                    if (dbRecordsDict.TryGetValue(path, out dbRecord))
                    {
                        asrToDelete.Add(dbRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Turns walk failures into database changes. Not-found paths that have a row are deleted.
        /// Access failures and missing photo library permission are saved as errored uploads. The
        /// auto-save sets exist only for a schedule, and with a schedule, error rows go through the
        /// auto-save database so both stores stay linked.
        /// </summary>
        private void IdentifyAndSaveErrors(IEnumerable<WalkedFileSystemObject> failedFsos,
                                           IDictionary<string, IAutoSaveRecord> dbRecordsDict,
                                           CancellationToken cancellationToken,
                                           IScheduleRecord scheduleRecord = null, string destinationNodeId = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var failedWfsoEnumerator = failedFsos.GetEnumerator())
            {
                var errorUploadRecords = new HashSet<UploadRecord>();
                var asrErrorRecords = scheduleRecord == null ? null : new HashSet<AutoSaveRecord>();
                var asrToDeleteOnError = scheduleRecord == null ? null : new HashSet<AutoSaveRecord>();

                while (failedWfsoEnumerator.MoveNext())
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var failedWfso = failedWfsoEnumerator.Current;
                    var exception = failedWfso.Exception;
                    switch (exception)
                    {
                        case FileOrFolderNotFoundAndTypeUnknownException er:
                        {
                            // Try to save an Icloud delete that was detected during prep phase
                            // If entry was previously in DB, store in delete set
                            if (dbRecordsDict != null && dbRecordsDict.TryGetValue(er.Path, out var dbRecord))
                            {
                                // With no schedule this set is null, so one-time uploads never
                                // delete anything here.
                                asrToDeleteOnError?.Add(dbRecord as AutoSaveRecord);
                            }

                            break;
                        }
                        case FileOrFolderAccessException er:
                        {
                            var record = new UploadRecord
                            {
                                Path = er.Path,
                                DestinationNodeId = destinationNodeId,
                                ScheduleId = scheduleRecord?.ScheduleId ?? Constants.ManualUploadDefaultScheduleId,
                                Status = er.ToTransferStatus(),
                                ErrorCode = er.ToTransferError()
                            };
                            errorUploadRecords.Add(record);
                            // The system file id is built from a hash of the path, because the
                            // file could not be read to get a real id.
                            asrErrorRecords?.Add(new AutoSaveRecord(record, scheduleRecord.LocalPath,
                                                                    new SystemFileIdentifier(string.Empty,
                                                                        er.Path.ToHashString())));
                            break;
                        }
                        case PhotoLibraryNeedsPermissionException er:
                        {
                            var fso = _fileSystem.GetPath(er.CurrentEnumerationPath);
                            var record = GetUploadRecord(er.CurrentEnumerationPath, fso,
                                                         scheduleRecord?.DestinationNodeId ?? destinationNodeId,
                                                         scheduleRecord);
                            record.Status = TransferStatus.Errored;
                            record.ErrorCode = TransferError.NeedsPhotoLibraryPermissions;
                            errorUploadRecords.Add(record);
                            asrErrorRecords?.Add(new AutoSaveRecord(record, scheduleRecord.LocalPath,
                                                                    _systemFileIdentifier.GetFileIdFromPath(
                                                                        fso.TargetType, fso.Path)));
                            break;
                        }
                    }
                }

                // Upload rows are deleted before their auto-save rows, so no pending upload is
                // left pointing at a removed record.
                if (asrToDeleteOnError != null && asrToDeleteOnError.Any())
                {
                    _manualUploadDatabase.DeleteUploadRecordsForPaths(
                                                                      asrToDeleteOnError.Select(r => r.Path),
                                                                      scheduleRecord?.ScheduleId ??
                                                                      Constants.ManualUploadDefaultScheduleId);
                    var errorCount = _autoSaveDatabase.DeleteAutoSaveRecords(asrToDeleteOnError);
                    _logger.Information($"Cleaning up {errorCount} backup records " +
                                        $"since they were not found on the file-system.");
                }

                int saveCount = 0;
                if (asrErrorRecords != null && asrErrorRecords.Any())
                {
                    saveCount = _autoSaveDatabase.SaveAutoSaveRecords(errorUploadRecords, asrErrorRecords);
                }
                else if (errorUploadRecords.Any())
                {
                    saveCount = _manualUploadDatabase.SaveUploadRecord(errorUploadRecords.ToList());
                }

                if (saveCount > 0) _logger.Information($"Saved {saveCount} errored records");
            }
        }
        
        /// <summary>
        /// Cloud get changes service keeps track of which Node IDs have changed in cloud
        /// This call compares it against our current upload records. The DB find query can optionally
        /// only find those records which match NodeIds that we passed in through the parameter.
        /// </summary>
        /// <param name="rootDirPath"></param>
        /// <param name="record"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="nextUploadTime"></param>
        private async Task<int> IdentifyRecordsChangedInCloud(string rootDirPath, IScheduleRecord record, CancellationToken cancellationToken, DateTimeOffset? nextUploadTime = null)
        {
            _logger.Debug("Looking for changes made in cloud for schedule: " + record.LocalPath);
            // While the app is cold-booting, cloud changes are skipped and 0 is reported. The next
            // scan picks them up.
            if (_appStatus.IsColdBooting)
            {
                _logger.Debug("App is still coldbooting. Skip looking for changes made in cloud for schedule: " + record.LocalPath);
                return 0;
            }
            cancellationToken.ThrowIfCancellationRequested();
            // If a cloud change fetch is running, it is awaited so the changes read below are
            // current.
            if (_changesService.IsGettingChanges)
            {
                _logger.Debug("Waiting For GetChanges: " + record.LocalPath);
                await _changesService.GetLatestChanges()
                    .WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            var changedUploadRecords = new List<UploadRecord>();
            var changedAsrRecords = _autoSaveCloudChanges.GetCloudChanges(record.ScheduleId);
         
            foreach (var autoSaveRecord in changedAsrRecords)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The cloud link is cleared so the item uploads again as a new node. The cloud
                // name is reset to the friendly name.
                autoSaveRecord.NodeId = null;
                autoSaveRecord.NodeParents = null;
                autoSaveRecord.Version = 0;
                autoSaveRecord.SetCloudName(autoSaveRecord.FriendlyName);
                try
                {
                    var localFso = _fileSystem.GetPath(autoSaveRecord.Path);
                    if (localFso == null)
                    {
                        // A file that no longer exists locally gets no upload row. Its auto-save
                        // row is still saved below, so the count check can fail.
                        Assume.ShouldNotHappen("Should not find cloud changes for deleted files");
                        continue;
                    }
                    _photoLibraryService.TryGetPhotoLibrary(autoSaveRecord.Path, out var photoLibrary);
                    changedUploadRecords.Add(GetUploadRecord(rootDirPath, localFso, record.DestinationNodeId, record, photoLibrary?.Path, nextUploadTime, nextUploadTime == null ? RetryReason.None : RetryReason.DeferredUploads));
                }
                catch (Exception e) when
                    (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException)
                {
                    //the file in autoSaveRecord is missing modified/created dates and size, leading to exceptions. Skip this file.
                    _logger.Debug(e, "Failed to add '{0}'; skipping.", autoSaveRecord.Path);
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            var savedCount = _autoSaveDatabase.SaveAutoSaveRecords(changedUploadRecords, changedAsrRecords);
            // The check expects every changed record to be saved. A skipped file makes the two
            // counts differ.
            Assume.AreEqual(savedCount, changedAsrRecords.Count, $"Saved {savedCount} out {changedAsrRecords.Count} in the uploads database");
            _logger.Debug($"{savedCount} files and folders in schedule: {record.LocalPath} were modified in cloud");

            return savedCount;
        }

        #region Deep Scan

        /// <summary>
        /// Runs a deep scan unless any scan is already active on this schedule. In that case the
        /// deep scan is requeued after DeepScanRequeueDelay instead of running alongside. A
        /// cancelled scan is requeued the same way. Any other failure cancels the schedule. The
        /// stopwatch starts at the call, not when the task runs.
        /// </summary>
        public Task DeepScan(IScheduleRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            Stopwatch stopWatch = Stopwatch.StartNew();
            async Task ScanAsync()
            {
                _logger.Information($"Running DeepScan on schedule: {record.LocalPath}");
                App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupDeepScanStarted, Pivots.ScanSource.Enumeration, 1);

                var claimed = false;
                try
                {
                    // The check and the add happen under one lock, so two scans cannot both claim
                    // the schedule.
                    lock (_enumerationLock)
                    {
                        if (_enumerations.Contains(record.ScheduleId))
                        {
                            _logger.Information(
                                                $"Overlapping scan running on the same schedule: {record.LocalPath}. Try deep-scan later...");
                            _needsRequeueSubject?.OnNext(new BackupScanRequest(record, BackupScanType.DeepScan)
                            {
                                StartDelay = DeepScanRequeueDelay
                            });
                            return;
                        }

                        _enumerations.Add(record.ScheduleId);
                        claimed = true;
                    }

                    await DeepScan(record, record.Token).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (OperationCanceledException e)
                {
                    _logger.Warning(e, $"Cancelled DeepScan on schedule: {record.LocalPath}. Queuing DeepScan for a later time...");
                    _needsRequeueSubject?.OnNext(new BackupScanRequest(record, BackupScanType.DeepScan)
                    {
                        StartDelay = DeepScanRequeueDelay
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Failed to run DeepScan on schedule: {record.LocalPath}");
                    record.RequestCancellation();
                }
                finally
                {
                    stopWatch.Stop();
                    App.AddHealthMetric(HealthMetrics.Schedules.DeepEnumerationTime,
                                        stopWatch.ElapsedMilliseconds);
                    // Releasing the claim in finally frees the schedule whether the scan succeeds,
                    // is cancelled or fails. An early return from the overlap branch leaves the
                    // other scan's id in place.
                    if (claimed)
                    {
                        lock (_enumerationLock)
                        {
                            _enumerations.Remove(record.ScheduleId);
                        }
                    }
                }
            }

            return ScanAsync();
        }
        /// <summary>
        /// Deep scan performs 2 main tasks, deleting and updating sync details for files
        /// who didn't successfully put changes to cloud. Hence the design:
        /// 1. Revisit each and every file in the database and identify new files, file deletes, and directory deletes
        ///     1.1 for files we still have, identify if they need their "doesn't qualify" state to be removed
        ///     1.2 for files that no longer exist on disk, delete the auto save and manual upload records.
        /// 2. Identify files that qualify for filters and having the quick-scan change detector concluding no-changes are needed,
        ///    then caclculate the MD5 hash of the file and compare it with what's in cloud.
        ///     2.1 If MD5 doesn't match the node MD5, the file has changed, so we update the corresponding manual upload and auto save db records
        /// </summary>
        /// <param name="record"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task DeepScan(IScheduleRecord record, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var deletedFromFileSystemRecords = new List<AutoSaveRecord>();
            var potentiallyModifiedFilesMap = new Dictionary<AutoSaveRecord, IFileSystemObject>();

            // Telemetry tracking for how we are detecting changes and which phase of md5 detection we end up reconciling
            IDictionary<string, long> changesMap = new Dictionary<string, long>();
            IDictionary<string, long> ignoredChangesMap = new Dictionary<string, long>();
            long noChangeCount = 0;

            foreach (var autoSaveRecord in _autoSaveDatabase.GetRecordsForScheduleId(record.ScheduleId))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var asrNormalizedPath = autoSaveRecord.Path.NormalizePathWithoutTrailingSlash();
                var localFso = _fileSystem.GetPath(asrNormalizedPath);

                // The null check and the Exists check both count as not found.
                if (localFso == null || !localFso.Exists) // file not found
                {
                    HandleDeletes(autoSaveRecord, asrNormalizedPath, deletedFromFileSystemRecords);
                }
                else
                {
                    HandleModifications(autoSaveRecord, localFso, 
                        potentiallyModifiedFilesMap,
                        in changesMap,
                        in ignoredChangesMap,
                        ref noChangeCount);
                }
            }
            
            // Identify, Delete Database content for upload, Delete Auto-save database content
            // Delete First to handle Dropbox issue on App update with log out. Download on new App Update,
            // Log out, and log back in generates items with new creates date and modified date
            // so results in DeepScan declaring every item as deleted
            if (deletedFromFileSystemRecords.Any())
            {
                _manualUploadDatabase.DeleteUploadRecordsForPaths(deletedFromFileSystemRecords.Select(r => r.Path),
                                                                  record.ScheduleId);
                var deletedCount = _autoSaveDatabase.DeleteAutoSaveRecords(deletedFromFileSystemRecords);
                if (deletedCount != deletedFromFileSystemRecords.Count)
                {
                    _logger.Warning($"DeepScan detected {deletedFromFileSystemRecords.Count} records to be deleted but only removed {deletedCount}");
                }
                _logger.Information($"DeepScan identified and cleaned up {deletedCount} backup records in path: {record.LocalPath}");
            }
             
            // identify potential changes
            if (potentiallyModifiedFilesMap.Any())
            {
                // Detect MD5 changes
                // For these, need to calculate the md5s and compare with cloud
                var md5ChangedCount = await DetectMd5Changes(record, potentiallyModifiedFilesMap, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                
                if (md5ChangedCount > 0)
                {
                    App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.DeepScanMd5Mismatch, md5ChangedCount);
                }
            }
            
            // deep scan telemetry
            if (noChangeCount > 0)
            {
                App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.DeepScanNoChanges, noChangeCount);
            }
            if (changesMap.Any())
            {
                App.AddHealthMetric("DeepScanChangesDetected", changesMap);
            }
            if (ignoredChangesMap.Any())
            {
                App.AddHealthMetric("DeepScanChangesIgnored", ignoredChangesMap);
            }
        }

        /// <summary>
        /// Inside deep-scan, when we detect file-system changes, we cache the upload record for it and the corresponding file-system object
        /// so that later we can detect.
        /// 1. If it's a "deleted" file
        /// 2. If we should move the file to next-phase MD5 checking for identifying if changes occurred that we missed detecting in video/photos
        /// </summary>
        /// <param name="autoSaveRecord"></param>
        /// <param name="fso"></param>
        /// <param name="potentiallyModifiedFilesMap"></param>
        /// <param name="changesMap"></param>
        /// <param name="ignoredChangesMap"></param>
        /// <param name="noChangeCount"></param>
        private void HandleModifications(AutoSaveRecord autoSaveRecord, IFileSystemObject fso,
            in IDictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap,
            in IDictionary<string, long> changesMap,
            in IDictionary<string, long> ignoredChangesMap,
            ref long noChangeCount)
        {
            // Skips records whose status is below Completing, and records with no NodeId.
            // These have no cloud copy to compare against.
            if (autoSaveRecord.Status < TransferStatus.Completing)
                return;
            
            if (string.IsNullOrEmpty(autoSaveRecord.NodeId))
                return;
            
            // This overload has no system file id, so changes are judged on the record and file
            // only. Actionable changes are passed to the MD5 phase rather than re-queued straight
            // away.
            var changeIndicator = _backupFileChangeDetector.DetectChanges(autoSaveRecord, fso);
            var hasChanged = _backupFileChangeDetector.HasChanged(changeIndicator, BackupScanType.DeepScan);
            if (hasChanged)
            {
                // Should read that the change was associated with the date or size, so file is very latest supposedly
                // MD5 Detection for deep scan purposes goes through more advanced MD5 checks later
                _logger.Information($"Deep Scan found an actionable change: {changeIndicator} | Path: {fso.Path}");
                
                foreach (var indicator in changeIndicator.SetFlagsToList())
                {
                    changesMap.IncrementKey(indicator.ToString());
                }
                
                potentiallyModifiedFilesMap[autoSaveRecord] = fso;
            }
            else if (!changeIndicator.IsChangeIndicatorNone())
            {
                foreach (var indicator in changeIndicator.SetFlagsToList())
                {
                    ignoredChangesMap.IncrementKey(indicator.ToString());
                }
            }
            else if (fso.TargetType == TargetType.File && changeIndicator.IsChangeIndicatorNone()) // file is not changed, we don't need to add its info to db since we rely on quick scan for that.
            {
                noChangeCount++;
            }
        }

        private void HandleDeletes(AutoSaveRecord autoSaveRecord, string asrPath,
                                   in ICollection<AutoSaveRecord> deletedFromFileSystemRecords)
        {
            // A missing library item only counts as deleted if the path is also absent on disk.
            if (_photoLibraryService.IsPhotoLibraryContent(asrPath, out _))
            {
                //This is a photo library content, make sure it's really deleted from photo library
                if (_fileSystem.Exists(asrPath))
                {
                    return;
                }
            }

            deletedFromFileSystemRecords.Add(autoSaveRecord);
        }

        /// <summary>
        /// Batches the MD5 hash checks
        /// </summary>
        /// <param name="record">Backup schedule we are doing deep scan on</param>
        /// <param name="potentiallyModifiedFilesMap">When we previously encounrtered a modification, we cache it in this map
        ///     so that we only have to re-identify the files that potentially had some modifications</param>
        /// <param name="cancellationToken"></param>
        /// <returns>the count of files identified as md5 related changes</returns>
        private async Task<int> DetectMd5Changes(IScheduleRecord record,
                                        IReadOnlyDictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap,
                                        CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Splits the candidates into batches of DeepScanMd5CheckBatchSize, with the configured
            // delay between batches. For example, 250 files with a batch size of 100 give 3
            // batches.
            IObservable<IEnumerable<AutoSaveRecord>> modifiedFilesBatches =
                potentiallyModifiedFilesMap.Keys.BatchWithDelay(_appSettings.DeepScanMd5CheckBatchSize,
                                                                TimeSpan.FromSeconds(_appSettings
                                                                                         .DeepScanMd5CheckBatchDelayInSeconds),
                                                                cancellationToken);

            var md5ChangesCount = await modifiedFilesBatches.Select(batch =>
                Observable.FromAsync(() => DetectMd5Changes(record, batch, potentiallyModifiedFilesMap, cancellationToken)))
                                                            .Concat().Sum()
                                                            .Do(sum => { _logger.Debug($"DeepScan identified {sum} files with md5 mismatch"); })
                                                            .ToTask(cancellationToken)
                                                            .ConfigureAwait(continueOnCapturedContext: false);
            
            return md5ChangesCount;
        }

        /// <summary>
        /// Compares one batch with the cloud. If the node size differs, the file is re-queued
        /// without hashing. If the MD5 differs, the file is re-queued with the hash already
        /// computed. A missing node, an empty cloud MD5 or a failed hash skips the file. Any
        /// exception, including cancellation, is logged and returns 0 for the batch.
        /// </summary>
        private async Task<int> DetectMd5Changes(IScheduleRecord record, IEnumerable<AutoSaveRecord> batch,
                                         IReadOnlyDictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap,
                                         CancellationToken cancellationToken)
        {
            var md5ChangedUploadRecords = new List<UploadRecord>();
            var md5ChangedAutoSaveRecords = new List<AutoSaveRecord>();

            var sizeChangedUploadRecords = new List<UploadRecord>();
            var sizeChangedAutoSaveRecords = new List<AutoSaveRecord>();
            _logger.Debug($"Running md5 comparison on next batch of potentially modified files at {DateTimeOffset.Now}");
            try
            {
                foreach (var asr in batch)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var normalizedPath = asr.Path.NormalizePathWithoutTrailingSlash();
                    if (!potentiallyModifiedFilesMap.TryGetValue(asr, out IFileSystemObject fso))
                    {
                        _logger.Warning("DeepScan Ignoring " + asr.Path + " | Failed to get corresponding FSO");
                        continue;
                    }
                    // Fetch corresponding node
                    Node node;
                    try
                    {
                        var nodeResult = await _nodeService.GetNode(asr.NodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                        node = nodeResult;
                    }
                    catch (NodeNotFoundException e)
                    {
                        _logger.Error("DeepScan failed to get Node");
                        continue;
                    }
                    catch (AmazonHttpResponseException e)
                    {
                        _logger.Error("DeepScan failed to get Node");
                        continue;
                    }

                    // Early exit if node size doesn't match local file
                    if (node.ContentProperties?.Size is { } nodeSize && nodeSize != fso.Size)
                    {
                        var (autoSave, upload) = GetRecords(record, fso, null, asr);
                        sizeChangedUploadRecords.Add(upload);
                        sizeChangedAutoSaveRecords.Add(autoSave);
                        
                        // Don't burn CPU time identifying the file's MD5 since it already has a different size hence it has changed
                        continue;
                    }
                    
                    if (string.IsNullOrEmpty(node.ContentProperties?.MD5))
                    {
                        _logger.Warning("DeepScan Ignoring " + asr.Path + " | No Md5 value in Content Properties");
                        continue;
                    }

                    var cachedHash = GetHashOrNull(normalizedPath, cancellationToken);
                    if (string.IsNullOrEmpty(cachedHash))
                    {
                        _logger.Warning("DeepScan Ignoring " + asr.Path + " | Failed to compute MD5");
                        continue;
                    }

                    if (cachedHash == node.ContentProperties.MD5)
                    {
                        _logger.Debug($"DeepScan Ignoring " + asr.Path + $" | MD5: {cachedHash} " +
                                      $"matches node MD5: {node.ContentProperties.MD5}");
                        continue;
                    }

                    var (asrRecord, uploadRecord) = GetRecords(record, fso, cachedHash, asr);
                    md5ChangedAutoSaveRecords.Add(asrRecord);
                    md5ChangedUploadRecords.Add(uploadRecord);
                    
                    fso = null; // local file reference cleanup for garbage collection
                }

                if (sizeChangedUploadRecords.Any() || sizeChangedAutoSaveRecords.Any())
                {
                    _autoSaveDatabase.SaveAutoSaveRecords(sizeChangedUploadRecords, sizeChangedAutoSaveRecords);
                }
                
                if (md5ChangedUploadRecords.Any() || md5ChangedAutoSaveRecords.Any())
                {
                    var saved = _autoSaveDatabase.SaveAutoSaveRecords(md5ChangedUploadRecords,
                                                    md5ChangedAutoSaveRecords);
                    // Only MD5 changes are counted in the result. Size-mismatch saves are not
                    // included.
                    return saved;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "DeepScan failed to detect MD5 changes");
            }

            return 0;
        }

        /// <summary>
        /// The auto-save row is updated in place, and its status is mirrored from the new upload
        /// row.
        /// </summary>
        private (AutoSaveRecord, UploadRecord) GetRecords(IScheduleRecord record, IFileSystemObject fso,
                                                          string precomputedMd5, AutoSaveRecord asr)
        {
            var uploadRecord = GetUploadRecord(record.LocalPath, fso, record.DestinationNodeId, record,
                                               precomputedMd5: precomputedMd5);
            asr.ModifiedDate = fso.ModifiedDate;
            asr.Size = fso.Size;
            asr.Status = uploadRecord.Status;
            asr.StatusChanged = uploadRecord.StatusChanged;
            return (asr, uploadRecord);
        }

        /// <summary>
        /// Returns the lowercase-or-upper hex MD5 as produced by ToHexString, or null on any
        /// failure except cancellation. Cancellation is rethrown so the scan stops.
        /// </summary>
        private string GetHashOrNull(string path, CancellationToken cancellationToken)
        {
            try
            {
                using (var stream = _fileSystem.OpenRead(path))
                using (var hashingStream = new HashStream(stream, disposeStream: true))
                {

                    if (!hashingStream.CanRead)
                    {
                        _logger.Warning("DeepScan Ignoring " + path + " | Failed to read from stream");
                        return null;
                    }

                    hashingStream.ComputeHash(cancellationToken);
                    return hashingStream.Md5Hash?.ToHexString();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
