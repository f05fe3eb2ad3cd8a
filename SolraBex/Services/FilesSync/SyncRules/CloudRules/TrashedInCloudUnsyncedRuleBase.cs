/*
 * Shared gate for rules that act on cloud nodes deleted while their local item is still present
 * and unsynced. IsMatch accepts only a record whose LocalPath exists on disk and whose CloudStatus
 * is Unsynced, then asks INodeService whether the node is deleted. Derived rules add their own
 * conditions on top.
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

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public abstract class TrashedInCloudUnsyncedRuleBase : CloudRule
    {
        private readonly IFileSystem _fileSystem;
        private readonly INodeService _nodeService;

        /// <summary>
        /// Dependencies are stored unchecked; derived constructors validate them.
        /// </summary>
        protected TrashedInCloudUnsyncedRuleBase(LateBound<Operation> op, IFileSystem fileSystem, INodeService nodeService)
            : base(op)
        {
            _fileSystem = fileSystem;
            _nodeService = nodeService;
        }

        public override async Task<bool> IsMatch(Node cloudNode,
                                                 [CanBeNull] Node lastSyncNode,
                                                 [CanBeNull] FilesSyncRecord fileSyncRecord,
                                                 SyncEvent syncEvent,
                                                 CancellationToken cancellationToken)
        {
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            if (fileSyncRecord == null || fileSyncRecord.LocalPath == null)
                return false;

            // The local checks run before the node-service lookup, so records with missing files
            // or other statuses never reach IsNodeDeleted.
            if (!_fileSystem.Exists(fileSyncRecord.LocalPath))
                return false;

            if (fileSyncRecord.CloudStatus != CloudStatus.Unsynced)
                return false;

            return await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
        }
    }
}
