using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// A rule that triggers on <see cref="TargetType.File"/> <see cref="FilesSyncRecord"/> that exist on the file system and are either:
    /// Not synced, or have no cloud node or a pending cloud node.
    /// </summary>
    public class UploadFileRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public UploadFileRule(
            LateBound<UploadFileOperation> op,
            IFileSystem fileSystem)
            : base(op)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <inheritdoc />
        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            FilesSyncRecord fileRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // The null-conditional makes a null record compare unequal to File, so the later
            // dereferences of fileRecord are reached only for a non-null record.
            if (fileRecord?.TargetType != TargetType.File) return Task.FromResult(false);
            if (fileRecord.LocalPath == null) return Task.FromResult(false);

            // A missing cloud node counts the same as a "PENDING" one, so an upload that never
            // finished is retried.
            var cloudIsPending = cloudNode == null || cloudNode.Status == "PENDING";

            // Unsynced or pending alone is not enough; the local file must still exist, so a
            // record whose file is gone never triggers an upload.
            var result = (!fileRecord.LastSynced.HasValue ||
                          cloudIsPending) &&
                         _fileSystem.Exists(fileRecord.LocalPath);

            return Task.FromResult(result);
        }
    }
}
