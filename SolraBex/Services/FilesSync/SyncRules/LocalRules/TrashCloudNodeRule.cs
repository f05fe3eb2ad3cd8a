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
    /// A Rule that triggers on a cloud node that is no longer present on the local file system
    /// that originated from a <see cref="SyncEvent" /> with event source flags <see cref="EventSource.FileSystemWalker" />
    /// or <see cref="EventSource.Database" />.
    /// </summary>
    public class TrashCloudNodeRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public TrashCloudNodeRule(
            LateBound<TrashCloudNodeOperation> op,
            IFileSystem fileSystem) : base(op)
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
            if (cloudNode == null) return Task.FromResult(false);
            // Only walker or database events qualify; an event carrying neither flag never trashes
            // a cloud node, whatever its change type.
            if (!syncEvent.EventSource.HasFlag(EventSource.FileSystemWalker)
                && !syncEvent.EventSource.HasFlag(EventSource.Database)) return Task.FromResult(false);

            // Only an "AVAILABLE" cloud node is trashed, so a node still pending or already in
            // another state is left alone.
            var trashIsCloudComplete = cloudNode.Status == "AVAILABLE";

            // ReSharper disable once PossibleInvalidOperationException
            var locallyTrashed = (syncEvent.ChangeType == ChangeType.Delete ||
                                  fileRecord?.TransferType == SyncTransferType.Delete)
                                 && trashIsCloudComplete
                                 && fileRecord?.LocalPath != null
                                 && !_fileSystem.Exists(fileRecord.LocalPath);

            return Task.FromResult(locallyTrashed);
        }
    }
}
