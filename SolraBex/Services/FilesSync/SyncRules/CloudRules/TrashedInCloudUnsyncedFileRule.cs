using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// Occurs when a file that was in the sync set moves out of the sync set,
    /// or a file is moved to the root of the sync set (while it was deleted in the cloud).
    /// If the file is deleted in the cloud, we should consider the node
    /// deleted also in the local state.
    /// </summary>
    public class TrashedInCloudUnsyncedFileRule : TrashedInCloudUnsyncedRuleBase
    {
        /// <summary>
        /// The base rule gets the clear-metadata operation together with the file system and node
        /// service that it uses for its own checks.
        /// </summary>
        public TrashedInCloudUnsyncedFileRule(LateBound<ClearMetadataOperation> op, IFileSystem fileSystem, INodeService nodeService) : base(op, fileSystem, nodeService)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
        }

        public override Task<bool> IsMatch(Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                throw new ArgumentNullException(nameof(cloudNode));

            // Only FILE nodes go on to the shared trashed-and-unsynced test in the base class;
            // folders and every other kind return false without further checks.
            if (cloudNode?.Kind == "FILE")
                return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);

            return Task.FromResult(false);
        }
    }
}
