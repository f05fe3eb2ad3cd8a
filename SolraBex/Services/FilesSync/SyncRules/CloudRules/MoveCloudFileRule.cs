/*
 * Restricts the shared cloud-move matching to file records: it hands a move-file operation and the
 * database, metadata, path-mapper and node-service dependencies to MoveCloudRuleBase, and its
 * IsMatch forwards to the base checks only when the record targets a file. Folder records are
 * answered with false here, so only the folder variant of the rule can match them.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Metrics;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
	public class MoveCloudFileRule : MoveCloudRuleBase
	{
		public MoveCloudFileRule(
			LateBound<MoveCloudFileOperation> op,
			IFilesSyncDatabase filesSyncDatabase,
			IFilesSyncMetadata filesSyncMetadata,
			ISyncPathMapper syncPathMapper,
			INodeService nodeService) : base(op, filesSyncDatabase, filesSyncMetadata, syncPathMapper, nodeService)
		{
			// C# runs the base constructor first, so these checks reject a null argument only
			// after the base has stored it.
			if (op == null) Exceptions.ThrowArgumentNull(nameof(op));
			if (filesSyncDatabase == null) Exceptions.ThrowArgumentNull(nameof(filesSyncDatabase));
			if (filesSyncMetadata == null) Exceptions.ThrowArgumentNull(nameof(filesSyncMetadata));
			if (syncPathMapper == null) Exceptions.ThrowArgumentNull(nameof(syncPathMapper));
			if (nodeService == null) Exceptions.ThrowArgumentNull(nameof(nodeService));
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
