/*
 * Decides whether a cloud-side rename of a synced item should be copied to disk. The match test
 * drops incomplete or unavailable input, accepts only cloud or database events, compares the cloud
 * node with the node saved at last sync, and finally checks that the item on disk still carries
 * the record's node id. Subclasses add only the file-or-folder test before calling it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// Matches a synced item renamed in the cloud within the same folder since the last sync, when
    /// the file on disk still carries the record's identity; the local item takes the cloud name.
    /// </summary>
    public abstract class RenameLocalRuleBase : CloudRule
    {
        private readonly IFilesSyncMetadata _filesSyncMetadata;

        protected RenameLocalRuleBase(LateBound<Operation> op, IFilesSyncMetadata filesSyncMetadata) : base(op)
        {
            _filesSyncMetadata = filesSyncMetadata ?? throw new ArgumentNullException(nameof(filesSyncMetadata));
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Records set to fall back to create and delete, and nodes that are not Available, are
            // left to other rules.
            if (cloudNode == null || lastSyncNode == null || fileSyncRecord?.LocalPath == null
                || fileSyncRecord.RetryReason == RetryReason.FallbackToCreateDelete || cloudNode.Status != NodeStatus.Available)
            {
                return Task.FromResult(false);
            }

            if (!(syncEvent.EventSource.HasFlag(EventSource.CloudDrive) || syncEvent.EventSource.HasFlag(EventSource.Database)))
            {
                return Task.FromResult(false);
            }

            var cloudName = PathEx.GetLocalName(cloudNode.Name);
            // Both parts are needed: version 7 against 5 with a.txt becoming b.txt counts, while a
            // newer version with the same name, or a new name at the same version, does not.
            var renamedInCloud = cloudNode.Version > lastSyncNode.Version && cloudName != PathEx.GetLocalName(lastSyncNode.Name);
            var sameParent = lastSyncNode.Parents?.Contains(cloudNode.GetFirstParent()) ?? false;
            // A different parent makes it a move rather than a rename, and a local name already
            // equal to the cloud name leaves nothing to do.
            if (!renamedInCloud || !sameParent || fileSyncRecord.LocalName == cloudName)
            {
                return Task.FromResult(false);
            }

            var metadata = _filesSyncMetadata.Get(fileSyncRecord.LocalPath);
            // The stored file id must validate for this path and name the record's node, so the
            // item on disk is still the one the record tracks.
            return Task.FromResult(_filesSyncMetadata.ValidateFileId(metadata, fileSyncRecord.LocalPath) && metadata.NodeId == fileSyncRecord.NodeId);
        }
    }
}
