/*
 * Matches a cloud file change that should overwrite the local copy: the sizes differ, both nodes
 * are files, the event did not come from the file system, and the cloud node is a strictly newer
 * version with a different MD5.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class UpdateLocalFileRule : CloudRule
    {
        public UpdateLocalFileRule([AllowNull] LateBound<UpdateLocalFileOperation> op)
            : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
        }

        public override Task<bool> IsMatch([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            // Equal sizes end the check early, so a content change that keeps the same size does
            // not match.
            if (fileRecord == null || cloudNode?.ContentProperties.Size == fileRecord.Size) return Task.FromResult(false);

            if (lastSyncNode == null || lastSyncNode.Kind == "FOLDER") return Task.FromResult(false);

            if (cloudNode == null || cloudNode.Kind == "FOLDER") return Task.FromResult(false);
            // Uses HasFlag, so an event that has the FileSystem flag set alongside other flags is
            // also rejected.
            if (syncEvent.EventSource.HasFlag(EventSource.FileSystem)) return Task.FromResult(false);
            var match = lastSyncNode != cloudNode &&
                        cloudNode.Version > lastSyncNode.Version && lastSyncNode.ContentProperties.MD5 != cloudNode.ContentProperties.MD5;
            return Task.FromResult(match);
        }
    }
}
