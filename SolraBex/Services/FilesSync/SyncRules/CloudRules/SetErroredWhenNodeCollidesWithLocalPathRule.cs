using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class SetErroredWhenNodeCollidesWithLocalPathRule : ILocalRule, ICloudRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;
        private readonly ISyncPathMapper _pathMapper;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFilesSyncMetadata _metadata;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;

        public SetErroredWhenNodeCollidesWithLocalPathRule(
            IFilesSyncDatabase filesSyncDatabase,
            ILogger logger,
            ISyncPathMapper pathMapper,
            ISelectiveSyncService selectiveSyncService,
            IFilesSyncMetadata metadata,
            INodeService nodeService,
            IFileSystem fileSystem)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (pathMapper == null) throw new ArgumentNullException(nameof(pathMapper));
            if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));

            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _pathMapper = pathMapper;
            _selectiveSyncService = selectiveSyncService;
            _metadata = metadata;
            _nodeService = nodeService;
            _fileSystem = fileSystem;
        }

        public async Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (cloudNode == null) return false;

            // Changes that come from the local file system are not checked here; only cloud and
            // database events can raise a path collision.
            if (syncEvent.EventSource.HasFlag(EventSource.FileSystem)) return false;

            if (await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false)) return false;

            // Exclude nodes that are not part of the sync set
            if (!await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false)) return false;

            // Get the local path of the cloud node
            string localPath = await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);

            // Is the node the same path as the existing FilesSync file (delay scan overrides for the next check)
            var metadata = _metadata.Get(localPath);
            // If the metadata at this path already names this node, the path is its own and there
            // is no collision, whatever the database record says.
            if (metadata != null && metadata.NodeId == cloudNode.NodeId) return false;

            // Is the path on the FilesSync DB?
            var existingRecord = _filesSyncDatabase.GetFileByLocalPath(localPath);

            // Is the path on the FilesSync DB associated with another node?
            if (existingRecord?.NodeId == null || existingRecord.NodeId == cloudNode.NodeId) return false;

            // Both a missing node and a null result lead to false, so a stale record never marks
            // the cloud node as errored.
            Node conflictingNode;
            try
            {
                // Bail out if the node associated with this FilesSyncRecord isn't found.
                // We could encounter this if we had a stale FilesSyncRecord in our DB 
                // (e.g. before a RIF we had a but once after a RIF we did not).
                conflictingNode = await _nodeService.GetNode(existingRecord.NodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            }
            catch (NodeNotFoundException)
            {
                return false;
            }

            // Bail out if the conflicting node is in the trash
            bool nodeIsDeleted = await _nodeService.IsNodeDeleted(conflictingNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            if (conflictingNode == null || nodeIsDeleted) return false;

            // Compare the local path of the node with the local path on disk
            string otherLocalPath = await _pathMapper.GetLocalPath(conflictingNode).ConfigureAwait(false);
            // The other node must still map to the path stored in its record; if it has moved in
            // the cloud, the clash is expected to clear once that move syncs.
            if (otherLocalPath != existingRecord.LocalPath) return false;

            //If this is a database event and the file was moved in the Cloud then we shouldn't set a file to error due to the original file colliding with the new file at the source location
            if (syncEvent.EventSource.HasFlag(EventSource.Database))
            {
                // A pending delete for this record means the local file is going away, so it
                // cannot collide.
                if (fileSyncRecord?.TransferType == SyncTransferType.Delete)
                    return false;

                // Example: the record is at /A/x, this node now maps to /B/x, and a file still
                // exists at /A/x that is not the other node's path. The node moved away from its
                // old path, so the clash at /B/x is not raised from this event.
                bool isMove = fileSyncRecord?.LocalPath != null && fileSyncRecord.LocalPath != localPath;
                bool sourcePathOccupied = isMove && _fileSystem.Exists(fileSyncRecord.LocalPath);
                bool conflictingNodeMoved = sourcePathOccupied && fileSyncRecord.LocalPath != otherLocalPath;
                if (conflictingNodeMoved)
                    return false;
            }

            // A path collision is confirmed only when every earlier check has passed.
            return true;
        }

        public Operation GetOperation(Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            // The operation marks the record with a PathCollision error and does not touch local
            // or cloud content.
            return new SetStatusToErroredOperation(_filesSyncDatabase, _logger, TransferError.PathCollision, _pathMapper, _nodeService)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };
        }
    }
}
