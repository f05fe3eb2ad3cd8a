/*
 * Decides whether a sync item should be marked errored because its local path reports an I/O
 * error, and builds the operation that records that error. IsMatch gets the local path in one of
 * two ways: from the cloud node for cloud-sourced events, or from the sync record otherwise. It
 * then asks the file system for an error and stores it in _error. GetOperation hands that stored
 * error to a SetStatusToErroredOperation. Because _error is instance state, GetOperation must
 * follow the matching IsMatch call on the same instance, with no other item checked in between.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class SetErroredWhenHasIOErrorRule : ILocalRule, ICloudRule
    {
        [NotNull]
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        [NotNull]
        private readonly ILogger _logger;

        [NotNull]
        private readonly ISyncPathMapper _syncPathMapper;

        [NotNull]
        private readonly IFileSystem _fileSystem;

        [NotNull]
        private readonly ISelectiveSyncService _selectiveSyncService;

        [NotNull]
        private readonly INodeService _nodeService;

        /// <summary>
        /// Written by every IsMatch call that reaches the file-system check and read by
        /// GetOperation. Calls that return earlier leave the value from a previous item in place.
        /// </summary>
        private TransferError _error;

        public SetErroredWhenHasIOErrorRule([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger,
            [NotNull] ISyncPathMapper syncPathMapper, [NotNull] IFileSystem fileSystem,
            [NotNull] ISelectiveSyncService selectiveSyncService, [NotNull] INodeService nodeService)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (syncPathMapper == null)
            {
                throw new ArgumentNullException("syncPathMapper", "[NullGuard] syncPathMapper is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException("selectiveSyncService", "[NullGuard] selectiveSyncService is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }

            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _syncPathMapper = syncPathMapper;
            _fileSystem = fileSystem;
            _selectiveSyncService = selectiveSyncService;
            _nodeService = nodeService;
        }

        [NotNull]
        public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            // The operation carries the three inputs unchanged plus the error captured by the
            // latest IsMatch, so the recorded error is whatever that check found.
            Operation result = new SetStatusToErroredOperation(_filesSyncDatabase, _logger, _error, _syncPathMapper, _nodeService)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };
            if (result == null)
            {
                throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FilesSync.Operations.Operation Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.SetErroredWhenHasIOErrorRule::GetOperation(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord)' is null.");
            }

            return result;
        }

        public async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            string localPath;
            // EventSource is tested as flags. An event carrying CloudDrive together with any other
            // source still takes this branch and gets its path from the cloud node, not from the
            // record.
            if (syncEvent.EventSource.HasFlag(EventSource.CloudDrive))
            {
                if (cloudNode == null)
                {
                    return false;
                }

                // A cloud node that the node service reports as deleted never matches, so no path
                // is resolved for it.
                bool isDeleted = await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                if (isDeleted)
                {
                    return false;
                }

                localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
            }
            else
            {
                // Local and database events need a record with a LocalPath. Without one there is
                // no path to probe and the rule does not match.
                if (fileSyncRecord == null)
                {
                    return false;
                }

                if (fileSyncRecord.LocalPath == null)
                {
                    return false;
                }

                localPath = fileSyncRecord.LocalPath;
            }

            // HasIOError both returns whether an error exists and writes the specific
            // TransferError into the field that GetOperation later uses.
            bool hasIOError = _fileSystem.HasIOError(localPath, out _error);
            // A missing file, folder or drive is excluded even when hasIOError is true, so an
            // absent path never makes this rule match.
            if (_error == TransferError.FileNotFound || _error == TransferError.FolderNotFound || _error == TransferError.DriveNotFound)
            {
                return false;
            }

            // With no cloud node, selection is taken as true and the selective-sync service is not
            // asked; otherwise the node must be selected. Both conditions must hold: for example,
            // a selected node whose path reports no error returns false.
            bool isSelected = cloudNode == null || await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
            return isSelected && hasIOError;
        }
    }
}
