/*
 * Abstract base for rules that match when a file marked as synced in its record still exists
 * locally but its cloud node has been deleted, so that subclasses can attach a local-delete
 * operation to that case. The checks run cheapest first: record presence and status, then a
 * file-system lookup, and only then the node service query.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public abstract class DeleteLocalSyncedRuleBase : CloudRule
    {
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;

        protected DeleteLocalSyncedRuleBase(LateBound<Operation> op, INodeService nodeService,
            IFileSystem fileSystem) : base(op)
        {
            _nodeService = nodeService;
            _fileSystem = fileSystem;
        }

        public override async Task<bool> IsMatch(Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            if (fileRecord == null) return false;
            if (fileRecord.CloudStatus != CloudStatus.Synced) return false;

            if (!_fileSystem.Exists(fileRecord.LocalPath)) return false;

            // Goes to the network only when the database does not already hold the node, as the
            // NodeSource value requests.
            return await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
        }
    }
}
