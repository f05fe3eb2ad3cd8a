/*
 * Applies the shared cloud-rename checks only to file records. It passes a rename-file operation
 * and the sync metadata to RenameCloudRuleBase, and IsMatch returns a completed false task for any
 * record whose TargetType is not File.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Metrics;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
	public class RenameCloudFileRule : RenameCloudRuleBase
	{
        public RenameCloudFileRule(LateBound<RenameCloudFileOperation> op,
			IFilesSyncMetadata filesSyncMetadata) : base(op, filesSyncMetadata)
		{
			// These checks run after the base constructor has stored the arguments, as C# calls
			// the base first.
			if (op == null) Exceptions.ThrowArgumentNull(nameof(op));
			if (filesSyncMetadata == null) Exceptions.ThrowArgumentNull(nameof(filesSyncMetadata));
		}

		public override Task<bool> IsMatch(
			Node cloudNode,
			Node lastSyncNode,
			FilesSyncRecord filesSyncRecord,
			SyncEvent syncEvent,
            CancellationToken cancellationToken)
		{
			if (filesSyncRecord == null) Exceptions.ThrowArgumentNull(nameof(filesSyncRecord));
			return filesSyncRecord?.TargetType == TargetType.File
				? base.IsMatch(cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken)
				.ThrowIfNull()
                : Task.FromResult(false).ThrowIfNull();
		}
	}
}
