// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.CloudDrive
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Database.ManualUpload;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Services.CloudDrive.Model;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.Events.Models;
    using Amazon.CloudDrive.Services.FilesSync;
    using Amazon.CloudDrive.Services.FilesSync.Model;
    using Amazon.CloudDrive.Services.FileSystem;
    using Amazon.CloudDrive.Services.FileSystem.Model;
    using Amazon.CloudDrive.Services.ManualUpload;
    using Amazon.CloudDrive.Services.Schedules;
    using Serilog;
    using Serilog.Events;

    /// <summary>
    /// Sends an UploadRecord to a file or folder upload. It builds the cloud parent folders first,
    /// then turns the storage layer's ignore exceptions into UploadResult statuses. Every other
    /// failure reaches the caller.
    /// </summary>
    public class BackupStorageService : IBackupStorageService
    {
        private readonly ICloudDriveStorageService _storageService;
        private readonly ILogger _logger;
        private readonly IManualUploadDatabase _uploadDatabase;
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IAppSettings _appSettings;
        private readonly IEventService _eventService;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;
        private readonly IAppModeHandler _appModeHandler;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IPhotoLibraryService _photoLibraryService;
        /// <summary>
        /// Resolves or creates the chain of cloud folders under a destination node and returns the
        /// last one.
        /// </summary>
        private readonly IBackupPathMapper _backupPathMapper;

        public BackupStorageService(
            ICloudDriveStorageService storageService,
            IManualUploadDatabase uploadDatabase,
            IAutoSaveDatabase autoSaveDatabase,
            ISchedulesManager schedulesManager,
            IAppSettings appSettings,
            ILogger logger,
            IEventService eventService,
            INodeService nodeService,
            IFileSystem fileSystem,
            IAppModeHandler appModeHandler,
            ISelectiveSyncService selectiveSyncService,
            IPhotoLibraryService photoLibraryService,
            IBackupPathMapper backupPathMapper)
        {
            _uploadDatabase = uploadDatabase;
            _autoSaveDatabase = autoSaveDatabase;
            _schedulesManager = schedulesManager;
            _storageService = storageService;
            _appSettings = appSettings;
            _logger = logger;
            _eventService = eventService;
            _nodeService = nodeService;
            _fileSystem = fileSystem;
            _appModeHandler = appModeHandler;
            _selectiveSyncService = selectiveSyncService;
            _photoLibraryService = photoLibraryService;
            _backupPathMapper = backupPathMapper;
        }

        /// <summary>
        /// Shared by all instances, it picks the random length of the optional upload delay.
        /// </summary>
        private static readonly Random R = new Random();

        // A lock to coordinate the awaits when creating a new folder in the given path.
        // Helps to avoid parallel requests that create two versions of the same folder.
        private static readonly SemaphoreSlim NewFolderLock = new SemaphoreSlim(1);

        /// <summary>
        /// Cancellation is checked once, before the record is dispatched, and folder uploads never
        /// receive the token. Folders in the photo library are never created remotely. They return
        /// Errored when the record already carries the missing-permission error and Ignored
        /// otherwise, and the record's error code is copied in either way.
        /// </summary>
        public async Task<UploadResult> Upload(
            UploadRecord record,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            switch (record.TargetType)
            {
                case TargetType.File:
                    return await UploadFile(record, cancellationToken).ConfigureAwait(false);

                case TargetType.Folder:
                    if (_photoLibraryService.IsPhotoLibraryPath(record.Path))
                    {
                        var result = new UploadResult
                        {
                            Status = record.ErrorCode == Database.TransferError.NeedsPhotoLibraryPermissions
                                ? TransferStatus.Errored
                                : TransferStatus.Ignored,
                            Error = record.ErrorCode,
                        };
                        return result;
                    }

                    return await UploadFolder(record).ConfigureAwait(false);

                // An unknown target type is counted as a health metric and thrown as
                // FileNotFoundException, so the caller sees a failure rather than an ignored
                // result.
                default:
                    App.AddHealthMetric(TransferError.TargetTypeUnknown, 1);
                    throw new FileNotFoundException("TargetType = Unknown");
            }
        }

        /// <summary>
        /// Filters by the schedule's content rules, waits out the optional delay and opens the
        /// local file inside the metric stream. It settles the overwrite rules for auto-save, then
        /// hands off to the lower overload. Only the two ignore exceptions are caught here;
        /// everything else propagates.
        /// </summary>
        private async Task<UploadResult> UploadFile(
            UploadRecord record,
            CancellationToken cancellationToken)
        {
            // If no schedule is found for the record, no content filter applies and the file is
            // uploaded.
            var schedule = _schedulesManager.GetScheduleRecordById(record.ScheduleId);
            if (schedule != null && !schedule.ContentFilter.Matches(record))
            {
                var result = new UploadResult
                {
                    Status = TransferStatus.Ignored,
                    RetryReason = RetryReason.ContentTypeFiltered,
                };
                return result;
            }

            // With UploadDelayInSeconds = 5, R.Next(5, 10) picks 5 to 9 whole seconds, because the
            // upper bound is exclusive. The wait ends early on cancellation.
            if (_appSettings.UploadDelayInSeconds > 0)
            {
                await Task.Delay(
                    TimeSpan.FromSeconds(R
                        .Next(_appSettings.UploadDelayInSeconds, _appSettings.UploadDelayInSeconds * 2)),
                    cancellationToken).ConfigureAwait(false);
            }

            // The edited copy is uploaded when one exists, but the auto-save lookup below still
            // uses the original Path. Both streams are disposed on every exit, including thrown
            // exceptions.
            using (var stream = _fileSystem.UploadStream(record.EditedPath ?? record.Path))
            {
                using (var hashStream = record.GetMonitorMetricStream(stream))
                {
                    // The check is made on the underlying file stream, not on the wrapper passed
                    // to the upload.
                    if (!stream.CanRead)
                    {
                        throw new StreamNotReadableException("The stream doesn't support reading because it's CanRead property is false.");
                    }

                    bool allowOverwrite = false;
                    bool enforceContentVersion = false;
                    int previousContentVersion = default;

                    // An auto-save file that already has a node and a non-default content version
                    // reuses that node. Overwrite is allowed, and the stored version is passed on
                    // for enforcement. Records missing either value are uploaded as new files.
                    if (record.IsAutoSave())
                    {
                        // check if the file was already uploaded before
                        var autoSaveRecord = _autoSaveDatabase.GetAutoSaveRecordByLocalPath(record.Path, record.ScheduleId);
                        if (autoSaveRecord?.NodeId != null && autoSaveRecord.ContentVersion != default)
                        {
                            allowOverwrite = true;
                            record.NodeId = autoSaveRecord.NodeId;
                            enforceContentVersion = true;
                            previousContentVersion = autoSaveRecord.ContentVersion;
                        }
                    }

                    // create a result and include node and status
                    // DONOT bubble up exceptions until after this catch block
                    Node node;
                    // This is the status reported when the upload returns normally. It is
                    // MultipartUploadCompleting for records the multipart threshold marks as
                    // multipart, otherwise Completed. The catch blocks below replace it.
                    var status = record.IsMultipartUpload(_appSettings.MultipartUploadMinSizeInBytes)
                        ? TransferStatus.MultipartUploadCompleting
                        : TransferStatus.Completed;
                    try
                    {
                        node = await UploadFile(record, hashStream, cancellationToken, allowOverwrite, enforceContentVersion, previousContentVersion).ConfigureAwait(false);
                    }
                    catch (FileIgnoredException exception)
                    {
                        // A file ignored while a resumable upload is completing still counts as
                        // Completed, because the exception carries the node.
                        node = exception.Node;
                        status = record.RetryReason == RetryReason.ResumableCompleting
                            ? TransferStatus.Completed
                            : TransferStatus.Ignored;
                    }
                    catch (FileIgnoredForPotientialDuplicationException)
                    {
                        // A potential conflict with iOS uploads yields no node, only the dedicated
                        // ignored status.
                        node = default;
                        status = TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads;
                    }

                    var result = new UploadResult
                    {
                        Node = node,
                        Status = status,
                    };
                    return result;
                }
            }
        }

        /// <summary>
        /// Steps in order: assign a local id for resumable uploads, enforce the maximum size, check
        /// quota, hash, ensure the parent folders exist, validate a reupdate, then upload. Each
        /// failed check throws before any remote folder is created.
        /// </summary>
        private async Task<Node> UploadFile(
            Database.ManualUpload.UploadRecord record,
            HashStream stream,
            CancellationToken cancellationToken,
            bool allowOverwrite,
            bool enforceContentVersion,
            int previousContentVersion)
        {
            // A local id is generated only for a seekable stream, with resumable uploads enabled,
            // length strictly above the threshold and no id yet. With a 10 MB threshold, a file of
            // exactly 10 MB gets none. The record is passed by ref so the database can update it.
            if (stream.CanSeek)
            {
                var fileLength = stream.Length;
                if (_appSettings.ResumableUploadsEnabled && fileLength > _appSettings.ResumableUploadsMinSizeInBytes && string.IsNullOrWhiteSpace(record.LocalId))
                {
                    if (!_uploadDatabase.GenerateLocalId(ref record))
                    {
                        throw new Exception("could not update local_id in the database.");
                    }
                }
            }

            var fso = new ManualUploadFileSystemObject(record);
            // The limit is tested against the size taken from the record, not the stream length,
            // which is read later.
            if (fso.Size > _appSettings.CloudDriveServiceUploadMaxFileSizeInBytes)
            {
                throw new FileSizeTooLargeException();
            }

            // Deduped uploads and reupdate retries skip the quota check. Otherwise a file that
            // doesn't fit publishes the OverQuota account state before throwing.
            if (record.UploadType != UploadType.Deduped
                && record.RetryReason != RetryReason.Reupdate
                && !_storageService.CanUploadFile(fso))
            {
                _eventService.Publish(new AccountStateEvent(AccountState.OverQuota));

                _logger.Error("file {0} puts the account over quota.", fso.Path);
                throw new FileOverQuotaException();
            }

            // The hash is computed before any parent folder is created. The record keeps the hex
            // MD5, or null when no hash was produced, and the stream length as its size.
            stream.ComputeHash(cancellationToken);
            record.PrecomputedMd5 = stream.Md5Hash?.ToHexString();
            record.Size = stream.Length;

            // The parent chain is resolved under the shared folder lock, and the record's ParentId
            // points at its last folder.
            var lastAncestor = await GetOrCreateLastAncestor(fso).ConfigureAwait(false);
            record.ParentId = lastAncestor.NodeId;
            // Reuploads and reupdate retries add overwrite permission on top of whatever the
            // auto-save check already granted.
            allowOverwrite |= record.UploadType == UploadType.Reupload || record.RetryReason == RetryReason.Reupdate;

            // A reupdate needs the local file to still exist. Each outcome is counted as a found
            // or not-found health metric.
            if (record.RetryReason == RetryReason.Reupdate)
            {
                if (fso.Path == null || !_fileSystem.Exists(fso.Path))
                {
                    App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.BackupLocalContentNotFound, 1);
                    throw new FileIgnoredException($"Reupdate file for node {record.NodeId} not found", default);
                }

                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.BackupLocalContentFound, 1);
            }

            return await _storageService.UploadFile(record, stream, allowOverwrite, enforceContentVersion, previousContentVersion, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A missing local folder is an error. Otherwise the parent folders are created, then the
        /// folder itself, and an ignored folder still returns its existing node as Ignored.
        /// </summary>
        private async Task<UploadResult> UploadFolder(UploadRecord record)
        {
            if (!_fileSystem.Exists(record.Path))
            {
                throw new DirectoryNotFoundException($"Folder for record '{record.Id}' [{record.Path}] does not exist.");
            }

            var fso = new ManualUploadFileSystemObject(record);

            var lastAncestor = await GetOrCreateLastAncestor(fso).ConfigureAwait(false);

            var status = TransferStatus.Completed;
            Node node;
            try
            {
                node = await _storageService
                    .CreateFolder(fso, lastAncestor.NodeId, throwOnIgnored: true)
                    .ConfigureAwait(false);
            }
            catch (FolderIgnoredException ioe)
            {
                node = ioe.Node;
                status = TransferStatus.Ignored;
            }

            // In sync mode, the folder's node is marked unselected in selective sync with the
            // ManualUpload reason. The boolean result is logged at Information when true and
            // Warning when false.
            if (node != null && _appModeHandler.IsSyncModeOn)
            {
                var syncResult = await _selectiveSyncService
                    .UpdateNode(node, selected: false, ExcludedFolderReason.ManualUpload)
                    .ConfigureAwait(false);

                _logger.Write(syncResult ? LogEventLevel.Information : LogEventLevel.Warning, $"Selective Sync Update Result for folder '{record.Path}': {syncResult}");
            }

            var result = new UploadResult
            {
                Node = node,
                Status = status,
            };
            return result;
        }

        /// <summary>
        /// Splits the cloud parent path into names, dropping empty entries so doubled or trailing
        /// separators add no levels; a null path gives no names. The destination defaults to the
        /// root node's id. The whole sequence runs under NewFolderLock, errors are logged with the
        /// path and rethrown, and the lock is released in finally.
        /// </summary>
        public async Task<Node> GetOrCreateLastAncestor(IFileSystemObject fso)
        {
            // This check sits outside the try, so a wrong type neither takes nor releases the
            // lock.
            if (!(fso is ManualUploadFileSystemObject ofso))
            {
                throw new ArgumentException("TargetObject is not of type ManualUploadFileSystemObject");
            }

            try
            {
                await NewFolderLock.WaitAsync().ConfigureAwait(false);

                var cloudParentPath = ofso.GetCloudParentPath();

                var parentNames = cloudParentPath?
                                      .Split(PathEx.PathSeparatorChars, StringSplitOptions.RemoveEmptyEntries)
                                  ?? Array.Empty<string>();

                var destinationNodeId = ofso.DestinationNodeId ?? (await _nodeService.GetRootNode().ConfigureAwait(false)).NodeId;

                var lastAncestor = await _backupPathMapper.GetOrCreateBackupDestination(
                    parentNames,
                    destinationNodeId,
                    true).ConfigureAwait(false);

                return lastAncestor;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to ensure parents exist for file " + fso.Path);
                throw;
            }
            finally
            {
                // The lock is released on every path, including failures, so one failed folder
                // creation does not block later uploads.
                NewFolderLock.Release();
            }
        }
    }
}
