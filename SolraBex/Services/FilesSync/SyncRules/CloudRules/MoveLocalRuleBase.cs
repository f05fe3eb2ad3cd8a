/*
 * Detects a cloud node that has moved to another parent folder since the last sync while its local
 * copy still sits under the old parent, so the derived rule's operation can move the local item.
 * IsMatch is a chain of early-exit checks, and a match needs every one to pass.
 */
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public abstract class MoveLocalRuleBase : CloudRule
    {
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IFilesSyncMetadata _filesSyncMetadata;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly INodeService _nodeService;

        /// <summary>
        /// Dependencies are stored unchecked; derived constructors validate them.
        /// </summary>
        protected MoveLocalRuleBase(LateBound<Operation> op,
                                    ISyncPathMapper syncPathMapper,
                                    IFilesSyncMetadata filesSyncMetadata,
                                    ISelectiveSyncService selectiveSyncService,
                                    INodeService nodeService)
            : base(op)
        {
            _syncPathMapper = syncPathMapper;
            _filesSyncMetadata = filesSyncMetadata;
            _selectiveSyncService = selectiveSyncService;
            _nodeService = nodeService;
        }

        public override async Task<bool> IsMatch(Node cloudNode,
                                                 [CanBeNull] Node lastSyncNode,
                                                 [CanBeNull] FilesSyncRecord fileSyncRecord,
                                                 SyncEvent syncEvent,
                                                 CancellationToken cancellationToken)
        {
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            // Without a record or a last-sync node there is no earlier state to compare with. A
            // record flagged FallbackToCreateDelete is never treated as a move.
            if (fileSyncRecord == null || lastSyncNode == null || fileSyncRecord.RetryReason == RetryReason.FallbackToCreateDelete)
                return false;

            // EventSource is tested as flags, so an event carrying CloudDrive or Database, alone
            // or with other bits, passes.
            if (!(syncEvent.EventSource.HasFlag(EventSource.CloudDrive) || syncEvent.EventSource.HasFlag(EventSource.Database)))
                return false;

            if (!await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false))
                return false;

            // The parent is looked up as a FOLDER node and then feeds both the parent-id
            // comparison and the local path mapping below.
            var parentNode = await _nodeService.GetParent(cloudNode.NodeId, "FOLDER", null, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            if (parentNode == null)
            {
                return false;//If no parent, we're at of the root, cannot be a sibling folder.
            }

            // True only when the cloud version is newer and the last-sync parents lack the current
            // parent id. Example: last sync at Version 3 with Parents [A] and cloud at Version 4
            // under B gives true; still under A gives false.
            bool onlyLocalNameChanged = cloudNode.Version > lastSyncNode.Version && !lastSyncNode.Parents.Contains(parentNode?.NodeId);
            if (!onlyLocalNameChanged)
                return false;

            // Queue up to move the file in the local path so the file names stay in sync.
            var lastSyncLocalPath = fileSyncRecord.LocalParentPath;
            var currentLocalPath = await _syncPathMapper.GetLocalPath(parentNode).ConfigureAwait(false);
            // The record's stored parent path is compared with the path the new parent maps to
            // locally. Equal paths mean the local item is already in place.
            bool localFileMoved = lastSyncLocalPath != currentLocalPath;
            if (!localFileMoved)
                return false;

            var metadata = _filesSyncMetadata.Get(fileSyncRecord.LocalPath);
            // ValidateFileId must accept the metadata for the recorded path before its NodeId is
            // read. The record, the cloud node and the metadata must all carry the same node id.
            return _filesSyncMetadata.ValidateFileId(metadata, fileSyncRecord.LocalPath) && fileSyncRecord.NodeId == metadata.NodeId && cloudNode.NodeId == metadata.NodeId;
        }
    }
}
