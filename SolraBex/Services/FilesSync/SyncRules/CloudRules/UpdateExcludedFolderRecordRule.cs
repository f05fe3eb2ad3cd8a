/*
 * Keeps an excluded folder's record current when its cloud node now maps to a different local
 * path, so the folder stays excluded under its new location. All the work happens inside IsMatch:
 * after the base, kind and event-source checks, it looks up the excluded-folder record by node id.
 * It then compares normalized paths and saves the new path and name as a side effect before
 * reporting a match.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// When a folder that was un-selected is moved somewhere else, we update the record with the new path / id
    /// So we don't need to unselect the folder again to prevent re-downloading it.
    /// </summary>
    [NullGuard(ValidationFlags.Arguments)]
    public class UpdateExcludedFolderRecordRule : UnselectedNeverDownloadedBase
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        public UpdateExcludedFolderRecordRule(LateBound<DoNothingOperation> op, ISelectiveSyncService selectiveSyncService, IFilesSyncDatabase filesSyncDatabase,
                                              IFileSystem fileSystem, ISyncPathMapper syncPathMapper, IFilesSyncMetadata filesSyncMetadata)
            : base(op, selectiveSyncService, fileSystem, syncPathMapper, filesSyncMetadata)
        {
            _filesSyncDatabase = filesSyncDatabase;
        }

        public override async Task<bool> IsMatch(Node cloudNode, Node? lastSyncNode, FilesSyncRecord? fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                throw new ArgumentNullException(nameof(cloudNode));

            // The base rule is asked first because its answer decides below whether a non-folder
            // node can continue.
            var isMatch = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            // Returns early only when both fail: a folder passes even if the base rule did not
            // match, and a non-folder passes only if it did.
            if (cloudNode.Kind != "FOLDER" && !isMatch)
                return false;

            if ((syncEvent.EventSource & EventSource.CloudDrive) != EventSource.CloudDrive)
                return false;

            // Only nodes already recorded as excluded are updated; any other node ends the check
            // here.
            var excludedFolder = _filesSyncDatabase.GetExcludedFolderByNodeId(cloudNode.NodeId);
            if (excludedFolder == null)
                return false;

            // The mapped path is normalized with a trailing slash so it is compared in the same
            // form as the stored record path.
            var path = PathEx.NormalizePathWithTrailingSlash(await SyncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false));
            // An unchanged path means the folder was not moved, so there is nothing to update.
            if (excludedFolder.Path == path)
                return false;
            excludedFolder.Path = path;
            excludedFolder.Name = cloudNode.Name;
            // A failed save is logged as fatal, but the rule still reports a match.
            if (!_filesSyncDatabase.SaveRecord(excludedFolder))
                App.Logger.Fatal("could not update the excluded folder for {node}", cloudNode);
            return true;
        }
    }
}
