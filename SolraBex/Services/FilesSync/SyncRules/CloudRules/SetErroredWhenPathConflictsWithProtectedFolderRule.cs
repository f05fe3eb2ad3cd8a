/*
 * Flags folder records whose local path is listed in the database's excluded folders with the
 * ProtectedFolder reason, and produces an operation that sets the record's status to errored with
 * a ProtectedFolderConflict error. IsMatch only reads the database and answers synchronously.
 * GetOperation builds a new operation on each call from the injected services and the three inputs
 * it receives, constructing it directly instead of through a late-bound reference.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class SetErroredWhenPathConflictsWithProtectedFolderRule : ILocalRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly Serilog.ILogger _logger;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly INodeService _nodeService;

        public SetErroredWhenPathConflictsWithProtectedFolderRule([AllowNull] IFilesSyncDatabase filesSyncDatabase, [AllowNull] ILogger logger, [AllowNull] ISyncPathMapper syncPathMapper, [AllowNull] INodeService nodeService)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (syncPathMapper == null) throw new ArgumentNullException(nameof(syncPathMapper));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));

            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _syncPathMapper = syncPathMapper;
            _nodeService = nodeService;
        }

        /// <summary>
        /// No match check happens here, so any inputs produce an errored-status operation; the
        /// nodes and the record are passed through unchanged, including nulls.
        /// </summary>
        public Operation GetOperation([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord)
        {
            var operation = new SetStatusToErroredOperation(_filesSyncDatabase, _logger, TransferError.ProtectedFolderConflict, _syncPathMapper, _nodeService)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };
            return operation;
        }

        public Task<bool> IsMatch([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode,
            [AllowNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Records without a local path cannot be looked up, so they never match; file records
            // are excluded as well.
            if (fileSyncRecord == null || fileSyncRecord.LocalPath == null) return Task.FromResult(false);
            if (fileSyncRecord.TargetType != TargetType.Folder) return Task.FromResult(false);

            var excludedFolderForPath = _filesSyncDatabase.GetExcludedFolderByPath(fileSyncRecord.LocalPath);
            // A path excluded for any other reason does not count; for example, a folder excluded
            // with a different ExcludedFolderReason yields false.
            var excludedForProtectedFolderMatch = excludedFolderForPath != null && excludedFolderForPath.Reason ==
                                                  ExcludedFolderReason.ProtectedFolder;
            return Task.FromResult(excludedForProtectedFolderMatch);
        }
    }
}
