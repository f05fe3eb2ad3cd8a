/*
 * Decides whether a sync record describes an item moved to another folder in the cloud. IsMatch
 * runs cheap checks on the record, event and nodes first. It then resolves the cloud parent and
 * the last-synced parent to local paths and compares each with the record's local parent path.
 * Last, it checks the file metadata stored at the local paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Metrics;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
	public abstract class MoveCloudRuleBase : LocalRule
	{
		readonly IFilesSyncDatabase _filesSyncDatabase;
		readonly IFilesSyncMetadata _filesSyncMetadata;
		readonly ISyncPathMapper _syncPathMapper;
		readonly INodeService _nodeService;

		protected MoveCloudRuleBase(LateBound<Operation> op,
			IFilesSyncDatabase filesSyncDatabase,
			IFilesSyncMetadata filesSyncMetadata,
			ISyncPathMapper syncPathMapper,
			INodeService nodeService) : base(op)
		{
			_filesSyncDatabase = filesSyncDatabase;
			_filesSyncMetadata = filesSyncMetadata;
			_syncPathMapper = syncPathMapper;
			_nodeService = nodeService;
		}

		public override async Task<bool> IsMatch(
			Node cloudNode,
			Node lastSyncNode,
			FilesSyncRecord fileSyncRecord,
			SyncEvent syncEvent,
			CancellationToken cancellationToken)
		{
			if (fileSyncRecord == null) Exceptions.ThrowArgumentNull(nameof(fileSyncRecord));

			// Both nodes are needed to compare the old and new parents, and a record marked
			// FallbackToCreateDelete never matches here.
			if (cloudNode == null || lastSyncNode == null || fileSyncRecord.RetryReason == RetryReason.FallbackToCreateDelete)
				return false;

			// An event matches only if its source carries the FileSystem or Database flag. An
			// event with neither returns false before any lookup.
			if (!syncEvent.EventSource.HasFlag(EventSource.FileSystem) &&
				!syncEvent.EventSource.HasFlag(EventSource.Database))
				return false;

			if (cloudNode.Status == "PENDING")
				return false;

			var parent = await _nodeService.GetParent(cloudNode.NodeId, "FOLDER", null, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
			if (parent == null) return false;

			var parentPath = await _syncPathMapper.GetLocalPath(parent).ConfigureAwait(false);
			// If the cloud parent already maps to the record's parent folder, the item has not
			// moved relative to the local tree.
			if (fileSyncRecord.LocalParentPath == parentPath) return false;

			var parentNode = _filesSyncDatabase.GetParentFolder(lastSyncNode.NodeId);
			if (parentNode == null) return false;

			var lastSyncParentPath = await _syncPathMapper.GetLocalPath(parentNode).ConfigureAwait(false);
			// The record's parent must differ from where the last sync saw the item as well;
			// matching either parent path ends the check with false.
			if (fileSyncRecord.LocalParentPath == lastSyncParentPath) return false;

			var metadata = _filesSyncMetadata.Get(fileSyncRecord.LocalPath);
			// The && keeps metadata.NodeId from being read when the stored file id does not
			// validate for the path.
			var isMatch = _filesSyncMetadata.ValidateFileId(metadata, fileSyncRecord.LocalPath) && fileSyncRecord.NodeId == metadata.NodeId;
			if (!isMatch) return false;

			var localParentPath = fileSyncRecord.LocalParentPath;
			var possibleParentMetadata = _filesSyncMetadata.Get(localParentPath);
			// Matching localParentPath to a cloud node with the same parentId means it was a folder move down, which means this specific operation won't match.
			if (_filesSyncMetadata.ValidateFileId(possibleParentMetadata, localParentPath) && cloudNode.Parents.Contains(possibleParentMetadata.NodeId))
				return false;

			return true;
		}
	}
}
