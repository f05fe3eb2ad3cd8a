/*
 * Narrows the shared synced-deletion check of DeleteLocalSyncedRuleBase to cloud nodes whose Kind
 * is the string FILE, and pairs the rule with a move-to-trash operation for local files. Any other
 * kind resolves to false at once without calling the base.
 */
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
    // Deletes synced files when remote deletion is encountered
    public class DeleteLocalSyncedFileRule : DeleteLocalSyncedRuleBase
    {
        public DeleteLocalSyncedFileRule([NotNull] LateBound<MoveLocalFileToTrashOperation> op, 
            [NotNull] INodeService nodeService, [NotNull] IFileSystem fileSystem)
            : base(op, nodeService, fileSystem)
        {
            if (op == null)
                throw new ArgumentNullException("op");
            if (nodeService == null)
                throw new ArgumentNullException("nodeService");
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // cloudNode must not be null because its Kind is read below, while the other arguments
            // are passed on unchecked.
            if (cloudNode == null)
                throw new ArgumentNullException("cloudNode");

            // The comparison is exact and case-sensitive, so "file" or "FOLDER" yields a completed
            // false task. For files, the base task is returned directly without an extra await.
            return cloudNode.Kind == "FILE" ? base.IsMatch(cloudNode, lastSyncNode, fileRecord, syncEvent, cancellationToken) : Task.FromResult(false);
        }
    }
}
