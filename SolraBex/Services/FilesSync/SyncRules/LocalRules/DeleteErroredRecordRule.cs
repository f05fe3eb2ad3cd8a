/*
 * Decides when an errored sync record should be dropped, and builds the operation that drops it.
 * IsMatch first calls IsParentErrored, which treats an orphaned cloud node, or one with no local
 * copy whose parent has an Errored record, as a match even when no record exists. Otherwise it
 * needs an Errored record, and then it matches if the record's path lies outside the sync folder,
 * or if the event-source test for missing cloud and local copies holds. GetOperation then returns
 * a DeleteRecordOperation carrying the three inputs, or a DoNothingOperation when there is no
 * record.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Implements both ILocalRule and ICloudRule, so one IsMatch and GetOperation pair serves both
    /// rule kinds.
    /// </summary>
    public class DeleteErroredRecordRule : ILocalRule, ICloudRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly INodeService _nodeService;
        private readonly ISyncPathMapper _syncPathMapper;
        /// <summary>
        /// Its Path is the root that every record's LocalPath must lie under for IsMatch to leave
        /// the record to its later checks.
        /// </summary>
        private readonly IAppSyncFolder _syncFolder;

        /// <summary>
        /// Every dependency is rejected when null, including filesSyncDatabase, which carries no
        /// NotNull attribute.
        /// </summary>
        public DeleteErroredRecordRule(IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileSystem fileSystem,
            [NotNull] INodeService nodeService,
            [NotNull] ISyncPathMapper syncPathMapper,
            [NotNull] IAppSyncFolder syncFolder)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            if (logger == null) throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            if (nodeService == null) throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            if (syncPathMapper == null) throw new ArgumentNullException("syncPathMapper", "[NullGuard] syncPathMapper is null.");
            if (syncFolder == null) throw new ArgumentNullException("syncFolder", "[NullGuard] syncFolder is null.");
            _filesSyncDatabase = filesSyncDatabase;
            _logger = logger;
            _fileSystem = fileSystem;
            _nodeService = nodeService;
            _syncPathMapper = syncPathMapper;
            _syncFolder = syncFolder;
        }

        /// <summary>
        /// Expects IsMatch to have returned true for the same inputs; it does no checks of its own
        /// beyond the null record.
        /// </summary>
        public Operation GetOperation(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            // A null record reaches here only when IsMatch matched through IsParentErrored, so
            // there is nothing in the database to delete.
            if (fileSyncRecord == null) return new DoNothingOperation(_filesSyncDatabase, _logger) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FilesSync.Operations.Operation Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DeleteErroredRecordRule::GetOperation(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord)' is null.");

            return new DeleteRecordOperation(_filesSyncDatabase, _logger)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            } ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FilesSync.Operations.Operation Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DeleteErroredRecordRule::GetOperation(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord)' is null.");
        }

        /// <summary>
        /// Returns false for a null node or one whose local file exists, true for an orphan, and
        /// otherwise whether any parent id has an Errored record.
        /// </summary>
        private async Task<bool> IsParentErrored(
            [CanBeNull] Node cloudNode)
        {
            if (cloudNode == null)
                return false;

            // The orphan check runs before any disk access, so an orphan matches even when its
            // local file is present.
            bool isOrphanNode = await _nodeService.IsOrphanNode(cloudNode).ConfigureAwait(false);
            if (isOrphanNode)
                return true;

            string localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
            // A local copy on disk means the node is still usable, so an errored parent alone does
            // not make it match.
            bool localFileExists = _fileSystem.Exists(localPath);
            if (localFileExists)
                return false;

            var nodeParents = cloudNode.Parents;
            // For example, Parents [A, B] where only B's record is Errored gives true; an empty
            // parent list asks about no ids.
            return _filesSyncDatabase.AnyRecordsHaveStatusByNodeIds(SyncStatus.Errored, nodeParents.ToArray());
        }


        public async Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Runs before the record checks, so a match can come with a null record.
            if (await IsParentErrored(cloudNode).ConfigureAwait(false))
                return true;

            if (fileSyncRecord == null)
                return false;

            if (fileSyncRecord.Status != SyncStatus.Errored)
                return false;

            // A null or empty LocalPath skips the outside-folder test and counts as no local file
            // below.
            bool isPathRecord = !string.IsNullOrEmpty(fileSyncRecord.LocalPath);
            if (isPathRecord && !fileSyncRecord.LocalPath.IsPathChildOf(_syncFolder.Path))
            {
                // Any path-bearing Errored record outside the sync root matches whatever the cloud
                // and local state are, and is counted as a health metric.
                App.AddHealthMetric(HealthMetrics.SyncEngine.RecordOutsideSyncFolder);
                return true;
            }

            bool isMissingCloudNode = cloudNode == null;
            // A null node short-circuits, so the node service is asked only about a node that
            // exists.
            bool nodeNotExists = isMissingCloudNode || await _nodeService.IsNodeDeleted(cloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            bool localFileExists = isPathRecord && _fileSystem.Exists(fileSyncRecord.LocalPath);

            //Check if the file was deleted on the cloud side
            if (syncEvent.EventSource.HasFlag(EventSource.CloudDrive))
                return nodeNotExists && !localFileExists;
            else if (syncEvent.EventSource.HasFlag(EventSource.FileSystem))
                return isMissingCloudNode && !localFileExists;
            else if (syncEvent.EventSource.HasFlag(EventSource.Database))
                return fileSyncRecord.TransferType == SyncTransferType.Delete;

            // An event with none of the three flags never matches.
            return false;
        }
    }
}
