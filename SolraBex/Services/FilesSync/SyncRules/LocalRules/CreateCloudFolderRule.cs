/*
 * Matches a folder record whose local path still exists on disk while the cloud side has no node,
 * or only one in PENDING status. The constructor hands the late-bound create-folder operation to
 * the base rule and keeps the file system only for that existence check. IsMatch never awaits and
 * returns an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class CreateCloudFolderRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public CreateCloudFolderRule([NotNull] LateBound<CreateCloudFolderOperation> op, [NotNull] IFileSystem fileSystem) 
            : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, FilesSyncRecord fileRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileRecord == null) throw new ArgumentNullException(nameof(fileRecord));
            if (fileRecord?.TargetType != TargetType.Folder)
            {
                return Task.FromResult(false);
            }

            if (fileRecord.LocalPath == null)
            {
                return Task.FromResult(false);
            }

            // A PENDING cloud node counts the same as a missing one, so a folder whose cloud
            // creation has not finished still matches.
            bool cloudFolderNonExistent = cloudNode == null || cloudNode.Status == "PENDING";
            // The && short-circuits, so the disk is probed only when the cloud side lacks the
            // folder.
            return Task.FromResult(cloudFolderNonExistent && _fileSystem.Exists(fileRecord.LocalPath));
        }
    }
}
