/*
 * Connects local sync records to the cloud drive. It uploads and updates files, creates folders,
 * and renames, moves and trashes remote nodes. Every operation that takes a record first looks up
 * the remote parent node id from the record's local parent path, then hands the work to the
 * storage service. Uploads and updates share the same preparation: they may assign a local id for
 * resumable transfer, enforce the size limit and obtain an MD5; after resumable or id-collision
 * failures they clear that id before rethrowing. Rename, move and trash go through the cloud drive
 * service and store each returned node in the cloud drive database.
 */
using System;
using System.IO;
using System.Net.Http;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Newtonsoft.Json;
using NullGuard;
using Serilog;
using Formatting = Newtonsoft.Json.Formatting;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Holds no state of its own beyond the injected dependencies, so one instance can serve any
    /// number of records.
    /// </summary>
    public class FilesSyncStorageService : IFilesSyncStorageService
    {
        /// <summary>
        /// Used only by RenameNode, MoveNode and TrashNode, which store each node the service
        /// returns so the local node cache matches the server.
        /// </summary>
        private readonly ICloudDriveDatabase _cloudDriveDatabase;

        /// <summary>
        /// Supplies the local path to node id mapping used by GetParentNode, and creates and resets
        /// the per-record local ids used for resumable uploads.
        /// </summary>
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        /// <summary>
        /// Performs folder creation, file uploads and the quota check, given a record and its
        /// parent node id.
        /// </summary>
        private readonly ICloudDriveStorageService _storageService;

        /// <summary>
        /// Issues the direct node operations (patch, move, trash) whose results are cached
        /// afterwards.
        /// </summary>
        private readonly ICloudDriveService _service;

        /// <summary>
        /// Used only to publish the over-quota account state when an upload is refused.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// Provides the resumable-upload switch and threshold, and the maximum upload size checked
        /// before every upload and update.
        /// </summary>
        private readonly IAppSettings _appSettings;

        private readonly ILogger _logger;

        /// <summary>
        /// Every dependency is required; the checks run in parameter order, so the exception names
        /// the first null argument and no field is assigned.
        /// </summary>
        public FilesSyncStorageService([AllowNull] ICloudDriveDatabase cloudDriveDatabase, [AllowNull] IFilesSyncDatabase filesSyncDatabase, [AllowNull] ICloudDriveStorageService storageService, [AllowNull] ICloudDriveService service, [AllowNull] IEventService eventService, [AllowNull] IAppSettings appSettings, [AllowNull] ILogger logger)
        {
            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException("cloudDriveDatabase", "[NullGuard] cloudDriveDatabase is null.");
            }

            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (storageService == null)
            {
                throw new ArgumentNullException("storageService", "[NullGuard] storageService is null.");
            }

            if (service == null)
            {
                throw new ArgumentNullException("service", "[NullGuard] service is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            _cloudDriveDatabase = cloudDriveDatabase;
            _filesSyncDatabase = filesSyncDatabase;
            _storageService = storageService;
            _service = service;
            _eventService = eventService;
            _appSettings = appSettings;
            _logger = logger;
        }

        /// <summary>
        /// The parent folder must already have a node id, otherwise GetParentNode throws before any
        /// remote call; a null result from the storage service becomes an InvalidOperationException
        /// instead of a null return.
        /// </summary>
        public async System.Threading.Tasks.Task<Node> CreateFolder([AllowNull] FilesSyncRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record", "[NullGuard] record is null.");
            }

            var parentNode = GetParentNode(record);
            var response = await _storageService.CreateFolder(record, parentNode, false, null, false).ConfigureAwait(false);
            if (response == null)
            {
                throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncStorageService::CreateFolder(Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord)' is null.");
            }
            return response;
        }

        public async System.Threading.Tasks.Task<Node> UploadFile([AllowNull] FilesSyncRecord record, [AllowNull] HashStream stream, System.Threading.CancellationToken cancellationToken, CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.RenameExisting, bool throwOnIgnored = false)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record", "[NullGuard] record is null.");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream", "[NullGuard] stream is null.");
            }

            if (record.TargetType != TargetType.File)
            {
                throw new ArgumentException("'record' is not of type 'File'", "record");
            }

            // Resumable mode needs the stream length, so it is considered only for seekable
            // streams. Because of short-circuiting, GenerateLocalId runs only when resumable
            // uploads are enabled, the length is strictly above the threshold and the record has
            // no local id yet. For example, with a 10 MB threshold a 10 MB file stays
            // non-resumable and an 11 MB file gets an id. A false result aborts the upload.
            if (stream.CanSeek)
            {
                long length = stream.Length;
                if (_appSettings.ResumableUploadsEnabled && length > _appSettings.ResumableUploadsMinSizeInBytes && string.IsNullOrWhiteSpace(record.LocalId) && !_filesSyncDatabase.GenerateLocalId(ref record))
                {
                    throw new Exception("could not update local_id in the database.");
                }
            }
            // The limit is compared against the recorded size, not the stream length measured
            // above.
            if (record.Size > _appSettings.CloudDriveServiceUploadMaxFileSizeInBytes)
            {
                throw new FileSizeTooLargeException();
            }
            // An upload that would exceed the quota is refused before any hashing or transfer. The
            // over-quota state is published for other listeners and logged with the path, and the
            // method then throws.
            if (!_storageService.CanUploadFile(record, 0L))
            {
                _eventService.Publish(new AccountStateEvent(AccountState.OverQuota));
                _logger.Error("file {0} puts the account over quota.", record.LocalPath);
                throw new FileOverQuotaException();
            }
            // A ResumableCompleting retry reuses the MD5 stored on the record and avoids rehashing
            // the stream. Any other case hashes the stream, and a false return from ComputeHash
            // yields null.
            var md5 = ((record.RetryReason != RetryReason.ResumableCompleting) ? ((!stream.ComputeHash(cancellationToken)) ? null : stream.Md5Hash?.ToHexString()) : record.Md5);
            cancellationToken.ThrowIfCancellationRequested();
            // Covers a ResumableCompleting record with no stored MD5, or a failed first hash, by
            // hashing the stream once more. Two failures end in Md5RequiredException, because the
            // upload is never attempted without a hash.
            if (md5 == null)
            {
                md5 = ((!stream.ComputeHash(cancellationToken)) ? null : stream.Md5Hash?.ToHexString());
            }
            if (md5 == null)
            {
                throw new Md5RequiredException("Thd MD5 is required to upload.");
            }
            var parentNode = GetParentNode(record);
            try
            {
                // The local id drives resumable behaviour: the flag passed after the cancellation
                // token is true only when a local id exists, and the id itself follows. The
                // last-but-one flag is true only for RequestTimeOut and PendingNodeCompleting
                // retries.
                var response = await _storageService.UploadFile(record, stream, parentNode, md5, conflictResolution, SuppressFileUpload.Deduplication, cancellationToken, false, !string.IsNullOrWhiteSpace(record.LocalId), record.LocalId, record.RetryTimerStart, throwOnIgnored, null, false, 0, record.RetryReason == RetryReason.RequestTimeOut || record.RetryReason == RetryReason.PendingNodeCompleting, false).ConfigureAwait(false);
                if (response == null)
                {
                    throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncStorageService::UploadFile(Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Helpers.HashStream,System.Threading.CancellationToken,Amazon.CloudDrive.Services.CloudDriveConflictResolution,System.Boolean)' is null.");
                }
                return response;
            }
            catch (Exception resumableException) when (resumableException is ResumableFileFailedException || resumableException is ResumableFileAbortedException || resumableException is ResumableFileFailedForUnknownReasonException || resumableException is PendingNodeAbortRetryException)
            {
                if (_filesSyncDatabase.ResetLocalId(record))
                {
                    record.LocalId = null;
                    record.LocalIdCreated = null;
                }
                throw;
            }
            catch (AmazonHttpResponseException ex) when (ex.ErrorType == "ID_ALREADY_EXISTS")
            {
                if (_filesSyncDatabase.ResetLocalId(record))
                {
                    record.LocalId = null;
                    record.LocalIdCreated = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps as UploadFile but targets the existing remote node, always
        /// overwrites, and can skip the transfer when the content is unchanged. No quota check
        /// happens here.
        /// </summary>
        public async System.Threading.Tasks.Task<Node> UpdateFile([AllowNull] FilesSyncRecord record, [AllowNull] HashStream stream, [AllowNull] Node localNode, System.Threading.CancellationToken cancellationToken, bool throwOnIgnored = false)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record", "[NullGuard] record is null.");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream", "[NullGuard] stream is null.");
            }

            if (localNode == null)
            {
                throw new ArgumentNullException("localNode", "[NullGuard] localNode is null.");
            }

            if (record.TargetType != TargetType.File)
            {
                throw new ArgumentException("'record' is not of type 'File'", "record");
            }

            // The resumable local id rules are the same as in UploadFile: a seekable stream, the
            // feature enabled, a size strictly above the threshold and no existing id.
            if (stream.CanSeek)
            {
                long length = stream.Length;
                if (_appSettings.ResumableUploadsEnabled && length > _appSettings.ResumableUploadsMinSizeInBytes && string.IsNullOrWhiteSpace(record.LocalId) && !_filesSyncDatabase.GenerateLocalId(ref record))
                {
                    throw new Exception("could not update local_id in the database.");
                }
            }
            if (record.Size > _appSettings.CloudDriveServiceUploadMaxFileSizeInBytes)
            {
                throw new FileSizeTooLargeException();
            }
            // The hash source is the same as in UploadFile: the stored MD5 on a
            // ResumableCompleting retry, otherwise the stream's hash, with a second attempt if the
            // first yields null.
            var md5 = ((record.RetryReason != RetryReason.ResumableCompleting) ? ((!stream.ComputeHash(cancellationToken)) ? null : stream.Md5Hash?.ToHexString()) : record.Md5);
            cancellationToken.ThrowIfCancellationRequested();
            if (md5 == null)
            {
                md5 = ((!stream.ComputeHash(cancellationToken)) ? null : stream.Md5Hash?.ToHexString());
            }
            if (md5 == null)
            {
                throw new Md5RequiredException("Thd MD5 is required to upload.");
            }
            // When the new hash equals the hash of the node's current content, the existing node
            // is returned with no request sent. A Reupdate retry bypasses this check and forces
            // the upload even when the hashes match.
            if (record.RetryReason != RetryReason.Reupdate && md5 == localNode.ContentProperties.MD5)
            {
                _logger.Information("MD5 matches for file with path {0}. Skipping updating", record.LocalPath);
                return localNode;
            }
            var parentNode = GetParentNode(record);
            try
            {
                // Passes Overwrite so the existing remote file is replaced rather than renamed,
                // and passes localNode's NodeId so the upload is tied to that node.
                var response = await _storageService.UploadFile(record, stream, parentNode, md5, CloudDriveConflictResolution.Overwrite, SuppressFileUpload.Deduplication, cancellationToken, true, !string.IsNullOrWhiteSpace(record.LocalId), record.LocalId, record.LocalIdCreated, throwOnIgnored, localNode?.NodeId, false, 0, false, false).ConfigureAwait(false);
                if (response == null)
                {
                    throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncStorageService::UpdateFile(Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Helpers.HashStream,Amazon.CloudDrive.Services.CloudDrive.Model.Node,System.Threading.CancellationToken,System.Boolean)' is null.");
                }
                return response;
            }
            catch (Exception resumableException) when (resumableException is ResumableFileFailedException || resumableException is ResumableFileAbortedException || resumableException is ResumableFileFailedForUnknownReasonException)
            {
                if (_filesSyncDatabase.ResetLocalId(record))
                {
                    record.LocalId = null;
                    record.LocalIdCreated = null;
                }
                throw;
            }
            catch (AmazonHttpResponseException ex) when (ex.ErrorType == "ID_ALREADY_EXISTS")
            {
                if (_filesSyncDatabase.ResetLocalId(record))
                {
                    record.LocalId = null;
                    record.LocalIdCreated = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Sends a patch carrying only the new name and the service form of the conflict
        /// resolution. Failures surface as exceptions through ReturnOrThrowExceptionOnFailure.
        /// </summary>
        public async System.Threading.Tasks.Task<Node> RenameNode([AllowNull] Node node, [AllowNull] string name, CloudDriveConflictResolution conflictResolution)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node", "[NullGuard] node is null.");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name", "[NullGuard] name is null.");
            }

            var changes = new RenameFileNodeChanges
            {
                name = name,
                conflictResolution = conflictResolution.GetServiceValue()
            };
            Node response = (Node)await _service.PatchNode(node.NodeId, changes).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            // The renamed node is saved before returning so later lookups by node see the new
            // name. A null response skips the save and becomes an exception.
            if (response != null)
            {
                _cloudDriveDatabase.SaveNode(response);
            }
            if (response == null)
            {
                throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncStorageService::RenameNode(Amazon.CloudDrive.Services.CloudDrive.Model.Node,System.String,Amazon.CloudDrive.Services.CloudDriveConflictResolution)' is null.");
            }
            return response;
        }

        public async System.Threading.Tasks.Task<Node> MoveNode(string fromNodeId, string toNodeId, string nodeId, CloudDriveConflictResolution cloudDriveConflictResolution)
        {
            if (fromNodeId == null)
            {
                throw new ArgumentNullException("fromNodeId", "[NullGuard] fromNodeId is null.");
            }

            if (toNodeId == null)
            {
                throw new ArgumentNullException("toNodeId", "[NullGuard] toNodeId is null.");
            }

            if (nodeId == null)
            {
                throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            }

            // The service gets the node id first, then the source and destination parent ids.
            // Callers pass them in the order from, to, node, so the arguments are reordered here.
            Node response = (Node)await _service.MoveNode(nodeId, fromNodeId, toNodeId, cloudDriveConflictResolution).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            // The moved node is cached with its new parent, which keeps local lookups consistent
            // with the server.
            if (response != null)
            {
                _cloudDriveDatabase.SaveNode(response);
            }
            if (response == null)
            {
                throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncStorageService::MoveNode(System.String,System.String,System.String,Amazon.CloudDrive.Services.CloudDriveConflictResolution)' is null.");
            }
            return response;
        }

        public async System.Threading.Tasks.Task<Node> TrashNode([AllowNull] Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node", "[NullGuard] node is null.");
            }

            // The true argument is fixed for every trash request. The node the service returns,
            // reflecting its trashed state, replaces the cached copy.
            Node response = (Node)await _service.TrashNode(node.NodeId, true).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            if (response != null)
            {
                _cloudDriveDatabase.SaveNode(response);
            }
            if (response == null)
            {
                throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncStorageService::TrashNode(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");
            }
            return response;
        }

        /// <summary>
        /// Maps the record's local parent path to a remote node id. Parents must therefore be
        /// created before their children: for example, folder "Docs" needs a mapped node id before
        /// "Docs/a.txt" can be uploaded.
        /// </summary>
        private string GetParentNode([AllowNull] FilesSyncRecord record)
        {
            string nodeIdByLocalPath = _filesSyncDatabase.GetNodeIdByLocalPath(record.LocalParentPath);
            // An unmapped parent raises ParentPathNotSyncedException with the parent path, so
            // callers can tell a missing parent apart from other failures.
            if (nodeIdByLocalPath == null)
            {
                throw new ParentPathNotSyncedException(record.LocalParentPath);
            }
            return nodeIdByLocalPath;
        }
    }
}
