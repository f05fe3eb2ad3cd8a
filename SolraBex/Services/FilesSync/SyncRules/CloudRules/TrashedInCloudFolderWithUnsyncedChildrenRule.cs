/*
 * Decides whether a cloud folder that was trashed must be recreated because its local copy still
 * holds children that were never synced, and hands the base CloudRule a late-bound
 * RecreateCloudFolderOperation to run. The check combines three sources keyed on the record's
 * local path: the node service for the cloud deletion state, the file system filter for local
 * emptiness, and the sync database for unsynced children.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class TrashedInCloudFolderWithUnsyncedChildrenRule : CloudRule
    {
        private readonly INodeService _nodeService;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IFileSystemFilter _fileSystemFilter;

        public TrashedInCloudFolderWithUnsyncedChildrenRule(
            LateBound<RecreateCloudFolderOperation> op,
            INodeService nodeService,
            IFilesSyncDatabase filesSyncDatabase,
            IFileSystemFilter fileSystemFilter) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (fileSystemFilter == null) throw new ArgumentNullException(nameof(fileSystemFilter));

            _nodeService = nodeService;
            _filesSyncDatabase = filesSyncDatabase;
            _fileSystemFilter = fileSystemFilter;
        }

        /// <summary>
        /// Only a folder node that has been synced before (lastSyncNode set) and has a record with
        /// a local path reaches the three lookups; new nodes, files and folders with no local path
        /// return false.
        /// </summary>
        public override async Task<bool> IsMatch(Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                throw new ArgumentNullException(nameof(cloudNode));

            // Exclude non-folders
            if (cloudNode.Kind != "FOLDER") return false;

            // Exclude operation if there is no local folder
            if (fileSyncRecord == null || fileSyncRecord.LocalPath == null) return false;

            // Exclude new nodes
            if (lastSyncNode == null) return false;

            bool nodeIsDeleted = await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            bool folderIsNotEmpty = !_fileSystemFilter.IsFolderEmpty(fileSyncRecord.LocalPath);
            bool existsNonTrashedChildren = _filesSyncDatabase.HasUnsyncedChildren(fileSyncRecord.LocalPath);

            // All three must hold: a trashed folder whose local copy is empty, or whose children
            // are all synced, returns false, and so does a non-empty folder that is still live in
            // the cloud.
            return folderIsNotEmpty && nodeIsDeleted && existsNonTrashedChildren;
        }
    }
}
