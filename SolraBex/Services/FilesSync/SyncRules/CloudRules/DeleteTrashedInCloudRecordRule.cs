/*
 * Decides whether a sync record should be dropped because its cloud node is deleted and nothing
 * remains locally. The rule hands a late-bound DeleteRecordOperation to CloudRule. IsMatch needs
 * three things: a record, a node that INodeService reports deleted, and a record with no LocalPath
 * or a path the file system says does not exist.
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
    public class DeleteTrashedInCloudRecordRule : CloudRule
    {
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;

        public DeleteTrashedInCloudRecordRule(LateBound<DeleteRecordOperation> op,
                                              INodeService nodeService,
                                              IFileSystem fileSystem)
            : base(op)
        {
            // These checks run after base(op), so CloudRule has already received op before a null
            // is rejected here.
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));

            _nodeService = nodeService;
            _fileSystem = fileSystem;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode,
                                                 [CanBeNull] Node lastSyncNode,
                                                 [CanBeNull] FilesSyncRecord fileSyncRecord,
                                                 SyncEvent syncEvent,
                                                 CancellationToken cancellationToken)
        {
            // A null record never matches, whatever the node state.
            if (fileSyncRecord == null) return false;
            
            // The single & evaluates both sides, so the file-system check runs even when the node
            // is not deleted. A record with a null LocalPath counts as already gone locally.
            return (await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false)) 
                   & (fileSyncRecord.LocalPath == null || !_fileSystem.Exists(fileSyncRecord.LocalPath));
        }
    }
}
