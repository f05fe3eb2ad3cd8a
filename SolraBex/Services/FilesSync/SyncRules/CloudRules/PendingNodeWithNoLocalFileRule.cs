/*
 * Matches a cloud node in PENDING status whose sync record has no last-synced node and whose local
 * file no longer exists, and pairs it with a delete-record operation. The checks run from cheapest
 * to costliest, so the file system lookup comes last and only runs for pending, recorded nodes.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class PendingNodeWithNoLocalFileRule : CloudRule
    {
        private readonly IFileSystem _fileSystem;

        public PendingNodeWithNoLocalFileRule(LateBound<DeleteRecordOperation> op, IFileSystem fileSystem)
            : base(op)
        {
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // The null-conditional turns a null cloud node into a null status, so it fails this
            // check too.
            if (cloudNode?.Status != "PENDING")
            {
                return Task.FromResult(false);
            }

            // A lastSyncNode means the node was synced before, so this rule does not apply to it.
            if (fileSyncRecord == null || lastSyncNode != null)
            {
                return Task.FromResult(false);
            }

            if (fileSyncRecord.LocalPath == null || _fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
