/*
 * Matches cloud items whose name changes when converted to a local name, and marks them errored
 * with TransferError.InvalidCharacters. IsMatch only considers an existing, non-deleted, selected
 * cloud node on an event without the FileSystem flag. It then compares the cloud name with its
 * local form from PathEx. For database-sourced events it also skips items whose record has
 * transfer type Delete, or that already exist on disk under a different local name. GetOperation
 * uses a fixed error code, so unlike the I/O rule this class keeps no state between calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class SetErroredWhenPathContainsIllegalCharactersRule : ILocalRule, ICloudRule
    {
        [NotNull]
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        [NotNull]
        private readonly ILogger _logger;

        [NotNull]
        private readonly ISelectiveSyncService _selectiveSyncService;

        [NotNull]
        private readonly ISyncPathMapper _syncPathMapper;

        [NotNull]
        private readonly INodeService _nodeService;

        [NotNull]
        private readonly IFileSystem _fileSystem;

        public SetErroredWhenPathContainsIllegalCharactersRule([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] ILogger logger,
            [NotNull] ISelectiveSyncService selectiveSyncService, [NotNull] ISyncPathMapper syncPathMapper,
            [NotNull] INodeService nodeService, [NotNull] IFileSystem fileSystem)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException("selectiveSyncService", "[NullGuard] selectiveSyncService is null.");
            }

            if (syncPathMapper == null)
            {
                throw new ArgumentNullException("syncPathMapper", "[NullGuard] syncPathMapper is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _selectiveSyncService = selectiveSyncService;
            _syncPathMapper = syncPathMapper;
            _nodeService = nodeService;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// cloudNode is required here although IsMatch accepts null. IsMatch returns false for a
        /// null node, so a caller that only calls this after a match never reaches the throw.
        /// </summary>
        public Operation GetOperation([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            if (cloudNode == null)
            {
                throw new ArgumentNullException("cloudNode", "[NullGuard] cloudNode is null.");
            }

            // The error code is fixed, so the operation does not depend on anything computed in
            // IsMatch.
            Operation result = new SetStatusToErroredOperation(_filesSyncDatabase, _logger, TransferError.InvalidCharacters, _syncPathMapper, _nodeService)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };
            if (result == null)
            {
                throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FilesSync.Operations.Operation Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.SetErroredWhenPathContainsIllegalCharactersRule::GetOperation(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord)' is null.");
            }

            return result;
        }

        public async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
            {
                return false;
            }

            // Deleted or unselected nodes never match, whatever the event source.
            bool isDeleted = await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            if (isDeleted)
            {
                return false;
            }

            bool isSelected = await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
            if (!isSelected)
            {
                return false;
            }

            // Any event carrying the FileSystem flag is rejected, including one that also carries
            // Database or CloudDrive.
            if (syncEvent.EventSource.HasFlag(EventSource.FileSystem))
            {
                return false;
            }

            // The node's name is first passed through GetCloudName and then mapped with
            // GetLocalName; the rule hinges on whether that mapping changes the string. For
            // example, if GetLocalName returns the same text, isDifferent is false and the rule
            // does not match for any event source.
            string cloudName = PathEx.GetCloudName(cloudNode.Name);
            string localName = PathEx.GetLocalName(cloudName);
            bool isDifferent = localName != cloudName;

            // The extra exclusions apply only to database events. For other events a differing
            // name matches directly.
            if (isDifferent && syncEvent.EventSource.HasFlag(EventSource.Database))
            {
                // A null record does not compare equal to Delete, so it falls through to the next
                // check.
                if (fileSyncRecord?.TransferType == SyncTransferType.Delete)
                {
                    return false;
                }

                // True only when the record has a LocalName that differs from the computed local
                // name. Its null test guarantees fileSyncRecord is non-null on the next line.
                bool fileSyncRecordHasDifferentLocalName =
                    fileSyncRecord?.LocalName != null && fileSyncRecord.LocalName != localName;
                // If such a record's LocalPath exists on disk, the item already has a local file
                // or folder under another name, so it is not flagged.
                if (fileSyncRecordHasDifferentLocalName && _fileSystem.Exists(fileSyncRecord.LocalPath))
                {
                    return false;
                }
            }

            return isDifferent;
        }
    }
}
