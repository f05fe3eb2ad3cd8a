/*
 * Decides whether a cloud change should yield the late-bound create-local-folder operation: only a
 * non-null cloud node whose Kind is exactly "FOLDER" can match, and for those nodes
 * CreateLocalRuleBase makes the final decision. The constructor passes its dependencies to the
 * base first and only then rejects any that are null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class CreateLocalFolderRule : CreateLocalRuleBase
    {
        public CreateLocalFolderRule([AllowNull] LateBound<CreateLocalFolderOperation> op, [AllowNull] IFileSystem fileSystem, [AllowNull] ISyncPathMapper syncPathMapper, [AllowNull] ISelectiveSyncService selectiveSyncService)
            : base(op, fileSystem, syncPathMapper, selectiveSyncService)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (syncPathMapper == null) throw new ArgumentNullException(nameof(syncPathMapper));
            if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public override Task<bool> IsMatch([AllowNull] Node cloudNode,
            [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A missing cloud node is a no-match rather than an error, since there is nothing to
            // create.
            if (cloudNode == null) return Task.FromResult(false);
            // Ordinal, case-sensitive comparison, so a Kind of "folder" would not match.
            if (cloudNode.Kind == "FOLDER")
            {
                return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);
            }

            return Task.FromResult(false);
        }
    }
}
