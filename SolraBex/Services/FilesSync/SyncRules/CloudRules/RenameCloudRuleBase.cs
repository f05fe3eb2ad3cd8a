/*
 * Decides whether a sync record describes an item renamed in the cloud. IsMatch compares the
 * record's local name with the local forms of the current cloud name and the last-synced name. It
 * then requires the file metadata at the record's path to validate and to carry the record's node
 * id.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Metrics;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public abstract class RenameCloudRuleBase : LocalRule
	{
		readonly IFilesSyncMetadata _filesSyncMetadata;
        
        protected RenameCloudRuleBase(
			LateBound<Operation> op,
			IFilesSyncMetadata filesSyncMetadata) : base(op)
		{
            _filesSyncMetadata = filesSyncMetadata;
		}

		public override Task<bool> IsMatch(
			Node cloudNode,
			Node lastSyncNode,
			FilesSyncRecord fileRecord,
			SyncEvent syncEvent,
			CancellationToken cancellationToken)
		{
			if (fileRecord == null) Exceptions.ThrowArgumentNull(nameof(fileRecord));
			if (cloudNode == null || fileRecord.RetryReason == RetryReason.FallbackToCreateDelete)
				return Task.FromResult(false)
                    .ThrowIfNull();
			if (cloudNode.Status == "PENDING")
				return Task.FromResult(false).ThrowIfNull();
			if (lastSyncNode == null)
				return Task.FromResult(false).ThrowIfNull();
			
			// Both names must differ from LocalName. With LocalName "a.txt" and a cloud name
			// mapping to "b.txt", a last-synced name that also maps to "a.txt" makes
			// lastSyncChanged false, so the rule does not match.
			var changed = fileRecord.LocalName != PathEx.GetLocalName(cloudNode.Name);
			if (!changed)
				return Task.FromResult(false).ThrowIfNull();

			var lastSyncChanged = fileRecord.LocalName != PathEx.GetLocalName(lastSyncNode.Name);
			if (!lastSyncChanged)
				return Task.FromResult(false).ThrowIfNull();
            
			var metadata = _filesSyncMetadata.Get(fileRecord.LocalPath);
			var matches = _filesSyncMetadata.ValidateFileId(metadata, fileRecord.LocalPath) && fileRecord.NodeId == metadata.NodeId;
			return Task.FromResult(matches).ThrowIfNull();
		}
	}
}
