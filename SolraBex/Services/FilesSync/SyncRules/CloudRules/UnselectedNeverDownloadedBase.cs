/*
 * Recognizes a cloud node that is not selected for sync and was never synced locally. The match
 * test rejects records with a last sync time and nodes the selective sync service reports as
 * selected. It then takes the local path from the record, or else from the path mapper, and treats
 * the node as never downloaded when nothing exists there or what exists does not carry this node's
 * id in valid metadata. Derived rules supply the operation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// Matches a cloud node outside the selection that was never synced: nothing at its local path
    /// carries its identity.
    /// </summary>
    public abstract class UnselectedNeverDownloadedBase : CloudRule
    {
        protected UnselectedNeverDownloadedBase(LateBound<Operation> op, ISelectiveSyncService selectiveSyncService, IFileSystem fileSystem,
            ISyncPathMapper syncPathMapper, IFilesSyncMetadata filesSyncMetadata)
            : base(op)
        {
            SelectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            SyncPathMapper = syncPathMapper ?? throw new ArgumentNullException(nameof(syncPathMapper));
            FilesSyncMetadata = filesSyncMetadata ?? throw new ArgumentNullException(nameof(filesSyncMetadata));
        }

        protected ISelectiveSyncService SelectiveSyncService { get; }

        protected IFileSystem FileSystem { get; }

        protected ISyncPathMapper SyncPathMapper { get; }

        protected IFilesSyncMetadata FilesSyncMetadata { get; }

        public override async Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A set LastSynced means the item was synced at some point; a null record passes this
            // check.
            if (cloudNode == null || fileSyncRecord?.LastSynced != null)
            {
                return false;
            }

            if (await SelectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false))
            {
                return false;
            }

            // With no record there is no stored path, so the mapper supplies the path the node
            // would have on disk.
            var localPath = fileSyncRecord?.LocalPath ?? await SyncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
            if (!FileSystem.Exists(localPath))
            {
                return true;
            }

            var metadata = FilesSyncMetadata.Get(localPath);
            // Only an item that validates and names this very node counts as downloaded; a foreign
            // or unreadable item at the path still matches.
            return !(FilesSyncMetadata.ValidateFileId(metadata, localPath) && metadata.NodeId == cloudNode.NodeId);
        }
    }
}
