/*
 * Marks a sync record as errored for a given TransferError, deriving the record's sync status and
 * retry reason from it and setting the cloud status to Synced. InternalRun does no work. Complete
 * updates an existing record. PersistAsync can also build a record from CloudNode when none exists
 * and fill in missing path parts. A unique-constraint clash is handled by deleting the conflicting
 * records and saving again. Persist throws, so persistence must go through PersistAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog.Events;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class SetStatusToErroredOperation : Operation, IRequiresAsyncPersist
    {
        /// <summary>
        /// Source of the sync status, error code and retry reason written to the record.
        /// </summary>
        private readonly TransferError _transferError;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly INodeService _nodeService;

        public SetStatusToErroredOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger, TransferError transferError,
            ISyncPathMapper syncPathMapper,
            INodeService nodeService) :
            base(filesSyncDatabase, logger)
        {
            _transferError = transferError;
            _syncPathMapper = syncPathMapper;
            _nodeService = nodeService;
        }

        public override string ToString()
            => $"{Name}({_transferError}): {CloudNode?.NodeId}; {FileRecord?.LocalPath}";

        /// <summary>
        /// Marked as nullable because the operation may hold only a CloudNode until PersistAsync
        /// creates the record.
        /// </summary>
        [CanBeNull] public override FilesSyncRecord FileRecord { get; set; }

        protected override Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;
            // With no record there is nothing to update: false is returned while operationStatus
            // remains Completed.
            if (FileRecord == null)
            {
                return false;
            }

            FileRecord.Status = _transferError.ToSyncStatus();
            FileRecord.StatusChanged = DateTimeOffset.Now;
            FileRecord.ErrorCode = _transferError;
            FileRecord.RetryReason = _transferError.ToRetryReason();
            FileRecord.CloudStatus = CloudStatus.Synced;
            return FilesSyncDatabase.SaveFile(FileRecord, CloudNode);
        }

        public override bool HandleUniqueConstraintViolation(UniqueConstraintViolationException e)
        {
            App.AddHealthMetric(
                HealthMetrics.UniqueConstraintViolation.AttemptedFix,
                1,
                e.Message,
                level: LogEventLevel.Information);

            bool result = true;
            // The conflict lookup is keyed by the column named in the exception.
            var conflictingRecords =
                FilesSyncDatabase.GetConflictingRecords(FileRecord, e.Column);
            if (conflictingRecords != null && conflictingRecords.Count > 0)
            {
                foreach (FilesSyncRecord cr in conflictingRecords)
                {
                    // Conflicting records whose Id is still the default 0 are not deleted. Because
                    // of the &&, the first failed delete skips all later deletes and the final
                    // save. For example, with three conflicts where the second delete fails, the
                    // third record is left alone and false is returned.
                    if (cr.Id != default(long))
                    {
                        result = result && FilesSyncDatabase.DeleteFile(cr, true, true);
                    }
                }
            }

            result = result && FilesSyncDatabase.SaveFile(FileRecord, CloudNode);
            return result;
        }

        public override bool Persist()
        {
            throw new NotSupportedException();
        }

        public async Task<bool> PersistAsync()
        {
            // The assert reports the case where both are null, and the following test returns
            // false for it anyway.
            System.Assume.Assert(
                CloudNode != null || FileRecord != null,
                nameof(CloudNode) + " should not be null if " + nameof(FileRecord) + " is null");
            if (CloudNode == null && FileRecord == null)
            {
                return false;
            }

            PathNodeList parents = null;
            if (CloudNode != null)
            {
                // Parents are fetched once, from the database or from the network if missing
                // there, and reused for every path mapping below.
                parents = await _nodeService
                    .GetParents(CloudNode, NodeSource.NetworkIfNotInDatabase)
                    .ConfigureAwait(false);
            }

            if (FileRecord == null)
            {
                if (CloudNode == null)
                {
                    return false;
                }

                string localPath = _syncPathMapper.GetLocalPath(CloudNode, parents);
                // A new record is built from the node. A Kind of "FILE" maps to File and any other
                // kind maps to Folder. Size falls back to 0 when the node has no content
                // properties.
                FileRecord = new FilesSyncRecord
                {
                    NodeId = CloudNode.NodeId,
                    TargetType = CloudNode.Kind == "FILE"
                        ? TargetType.File
                        : TargetType.Folder,
                    Size = CloudNode.ContentProperties?.Size ?? 0L,
                    CreatedDate = CloudNode.GetCreationDate(),
                    ModifiedDate = CloudNode.GetModificationDate()
                };
                FileRecord.SetPath(localPath);
            }

            // If any path part is missing and a CloudNode is known, the full local path is
            // recomputed from it.
            if (FileRecord.LocalPath == null ||
                FileRecord.LocalName == null ||
                FileRecord.LocalParentPath == null)
            {
                if (CloudNode != null)
                {
                    string localPath = _syncPathMapper.GetLocalPath(CloudNode, parents);
                    FileRecord.SetPath(localPath);
                }
            }

            string cloudPath = null;
            // When there is still no local path, the cloud path becomes the DisplayPath. Otherwise
            // cloudPath stays null and DisplayPath is cleared.
            if (FileRecord.LocalPath == null)
            {
                cloudPath = _syncPathMapper.GetCloudPath(CloudNode, parents,
                    PathEx.DirectorySeparatorString);
            }

            SyncStatus syncStatus = _transferError.ToSyncStatus();
            RetryReason retryReason = _transferError.ToRetryReason();
            FileRecord.DisplayPath = cloudPath;
            FileRecord.Status = syncStatus;
            FileRecord.StatusChanged = DateTimeOffset.Now;
            FileRecord.ErrorCode = _transferError;
            FileRecord.RetryReason = retryReason;
            FileRecord.CloudStatus = CloudStatus.Synced;
            return FilesSyncDatabase.SaveFile(FileRecord, CloudNode);
        }
    }
}
