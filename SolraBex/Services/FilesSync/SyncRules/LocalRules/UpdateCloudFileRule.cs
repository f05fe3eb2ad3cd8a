/*
 * Decides whether a local file that already exists in the cloud has changed and should be pushed
 * again, using the operation handed to the base constructor. IsMatch runs cheap guards first, then
 * compares the record's size against both the cloud node and the last synced node, and only when
 * that is inconclusive hashes the local file against the stored CRC.
 */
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
    /// A rule that triggers if the size of the local file differs from both the cloud node and the last synced node,
    /// or if the crc of the local file does not match the crc of the file sync record.
    /// </summary>
    public class UpdateCloudFileRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;
        private readonly IFastHashService _fastHashService;

        public UpdateCloudFileRule(
            LateBound<UpdateCloudFileOperation> op,
            IFileSystem fileSystem,
            IFastHashService fastHashService)
            : base(op)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _fastHashService = fastHashService ?? throw new ArgumentNullException(nameof(fastHashService));
        }

        /// <inheritdoc />
        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            FilesSyncRecord filesSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (cloudNode == null) return Task.FromResult(false);
            if (cloudNode.Kind != "FILE") return Task.FromResult(false);
            if (filesSyncRecord == null) return Task.FromResult(false);
            if (filesSyncRecord.TargetType != TargetType.File) return Task.FromResult(false);
            if (cloudNode.Status == "PENDING") return Task.FromResult(false);
            // A file that is absent on disk has no content to upload, so the rule does not apply.
            if (!_fileSystem.Exists(filesSyncRecord?.LocalPath)) return Task.FromResult(false);
            if (lastSyncNode == null) return Task.FromResult(false);
            // Any event carrying the CloudDrive flag is left to other rules, even when other
            // source flags are also set.
            if (syncEvent.EventSource.HasFlag(EventSource.CloudDrive)) return Task.FromResult(false);

            var isLocalSizeDifferent = filesSyncRecord.Size != cloudNode.ContentProperties.Size;
            var isLocalSizeDifferentFromLastSync = filesSyncRecord.Size != lastSyncNode.ContentProperties.Size;

            // Both sizes must differ to match without hashing. For example, record 120, cloud 100
            // and last sync 100 matches here, while record 100, cloud 120 and last sync 100 falls
            // through to the CRC check.
            if (isLocalSizeDifferent && isLocalSizeDifferentFromLastSync) return Task.FromResult(true);

            // This reads the local file, so it runs only when the sizes cannot decide the result;
            // the cancellation token is passed through to the hash.
            var crc = _fastHashService.Compute(filesSyncRecord.LocalPath, cancellationToken);
            var isLocalCrcDifferent = crc != filesSyncRecord.Crc;

            return Task.FromResult(isLocalCrcDifferent);
        }
    }
}
