/*
 * Detects when a file's size or modification time on disk no longer agrees with its sync record,
 * so that the operation given to the base constructor can refresh the record. It reads only file
 * system metadata for the record's local path and ignores the event source and both nodes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// A rule that triggers when the size or modified date of the local file differs
    /// from the file sync record.
    /// </summary>
    public class UpdateFileSystemInfoRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public UpdateFileSystemInfoRule(
            LateBound<UpdateFileSystemInfoOperation> op,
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
            // A null record or an empty path returns false before any disk access.
            if (string.IsNullOrEmpty(fileRecord?.LocalPath)) return Task.FromResult(false);

            // check for changes in size / modified date
            var localFso = _fileSystem.GetPath(fileRecord.LocalPath);
            // A missing path, or one whose type could not be determined, is skipped rather than
            // reported as changed.
            if (localFso == null || localFso.UnknownReason != TargetTypeUnknownReason.None) return Task.FromResult(false);

            // A size mismatch alone is enough to match, and in that case the date comparison is
            // skipped. Otherwise a modified date that fails EqualToSeconds against the record
            // marks the record as changed.
            var isChanged = fileRecord.Size != localFso.Size || !localFso.ModifiedDate.EqualToSeconds(fileRecord.ModifiedDate);
            return Task.FromResult(isChanged);
        }
    }
}
