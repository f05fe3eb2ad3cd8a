/*
 * Holds the sync engine's persistent state: cloud nodes with their parent and child links,
 * FilesSyncRecord rows for local items, folder statuses bubbled up from children, excluded
 * folders, and cold-boot timings. Records are looked up by local path, node id or uuid. Their
 * status changes through dedicated setters or the bulk reset methods, and the caller supplies the
 * timestamp. The StatusChanged, ParentPathChanged and ExcludedFolderChanged streams let other
 * services observe changes. Most writes return a bool, and lookups marked CanBeNull may return
 * null, so callers must handle both false and null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.IconOverlays;
using Autofac;
using Serilog;
using File = System.IO.File;
using SystemFileIdRecord = Amazon.CloudDrive.Services.FileSystem.Model.SystemFileIdentifier;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using JetBrains.Annotations;
using SQLite;

using TError = Amazon.CloudDrive.Database.TransferError;
using TStatus = Amazon.CloudDrive.Services.FilesSync.SyncStatus;
using TTransferType = Amazon.CloudDrive.Services.FilesSync.SyncTransferType;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFilesSyncDatabase
    {
        string SyncRootNodeId { get; set; }
        Node SyncRoot { get; }
        DateTimeOffset? LastRemainingFilesReported { get; set; }

        /// <summary>
        /// Retrieves the node from the cloud node table
        /// </summary>
        [CanBeNull] Node GetNodeByNodeId(string nodeId);

        /// <summary>
        /// Counts the number of child nodes, recursively
        /// </summary>
        int GetDescendantNodeIdCount(string nodeId);

        /// <summary>
        /// Gets the cloud parent folder for any given cloud child, from the database
        /// </summary>
        [CanBeNull] Node GetParentFolder(string childNodeId);

        /// <summary>
        /// Gets database children based on the parent, by default only the "AVAILABLE" status
        /// </summary>
        List<Node> GetChildNodes(string nodeId, string kind = null, string status = "AVAILABLE");
        
        /// <summary>
        /// Saves the node.
        /// </summary>
        bool SaveNode(Node node);

        /// <summary>
        /// Updates the filesSync table given the old and update node.
        /// </summary>
        bool UpdateNode([CanBeNull] Node oldNode, Node newNode);

        /// <summary>
        /// Deletes the node from the filesSync table. Based on deleteChildren will also delete any of the
        /// children of this node via its nodeId.
        /// </summary>
        bool DeleteNode(Node node, bool deleteChildren = true);

        TimeSpan? FoldersColdBootTime { get; set; }
        TimeSpan? SyncColdBootTime { get; set; }

        /// <summary>
        /// Returns SyncStatus flags, the same type that IIconOverlayService.GetStatus returns for a
        /// path.
        /// </summary>
        SyncStatus GetReportedStatus(string path);

        /// <summary>
        /// Checks Any records with the provided status belong to any of the provided Ids
        /// </summary>
        bool AnyRecordsHaveStatusByNodeIds(SyncStatus status, params string[] nodeIds);

        [CanBeNull] string GetNodeIdByLocalPath(string path);
        [CanBeNull] FilesSyncRecord GetSyncRootFileRecord();
        [CanBeNull] FilesSyncRecord GetFileByLocalPath(string path);
        [CanBeNull] FilesSyncRecord GetFileByNodeId(string nodeId);
        [CanBeNull] FilesSyncRecord GetFileByUuid(string uuid);
        bool IsLatestFileRecord(FilesSyncRecord record);

        /// <summary>
        /// excludePending has no default, so each caller must decide whether pending records are
        /// left out of the list.
        /// </summary>
        List<FilesSyncRecord> GetAllByParentPath(string parentPath, bool excludePending);
        int GetFilesCountByParentPath(string parentPath);

        bool HasUnsyncedChildren(string parentPath);
        bool HasSyncedChildren(string parentPath);
        bool HasIgnoredChildren(string parentPath);

        IReadOnlyCollection<FolderStatusRecord> ComputeBubbledStatus();
        void UpdateFolderStatuses();
        bool UpdateRootFolderStatus();

        bool BulkUpdateFolderReportedStatus();

        /// <summary>
        /// lastSyncNode is optional and defaults to null, so callers that have no last synced node
        /// can omit it.
        /// </summary>
        bool SaveFile(FilesSyncRecord record, Node lastSyncNode = null);
        /// <summary>
        /// A bare DeleteFile(record) passes deleteChildren true and forceDelete false. DeleteNode
        /// uses the same true default for deleteChildren.
        /// </summary>
        bool DeleteFile(FilesSyncRecord record, bool deleteChildren = true, bool forceDelete = false);
        bool ResetRetriesForPath(string path);
        bool ResetRetriesForNodeId(string nodeId);
        bool UpdateLocalPath(FilesSyncRecord record);
        /// <summary>
        /// These two return an int count rather than a bool. ResetErroredToWaiting also takes an
        /// optional TError, which is null by default.
        /// </summary>
        int ResetNonFinalizedToWaiting();
        int ResetErroredToWaiting(TError? errorCode = null);
        /// <summary>
        /// Status setters take statusChanged from the caller, so one timestamp can be shared across
        /// a batch of records.
        /// </summary>
        bool SetWaiting(FilesSyncRecord record, DateTimeOffset statusChanged);
        
        bool SetProcessing(FilesSyncRecord record, DateTimeOffset statusChanged);

        /// <summary>
        /// errorCode and retryReason both default to None, so a plain status change passes neither
        /// an error nor a retry reason.
        /// </summary>
        bool UpdateStatus(FilesSyncRecord record, TStatus status, DateTimeOffset statusChanged, TError errorCode = TError.None, RetryReason retryReason = RetryReason.None);
        int SetReupdateNodesToWaiting(List<string> reupdateNodeIds);
        bool UpdateTransferType(FilesSyncRecord record, TTransferType transferType);

        bool SetFinalizedChildrenOfFolderPathToWaiting(string path);
        bool UpdateFileSystemInfo(FilesSyncRecord record, LocalFileSystemObject fso);
        bool UpdateSubFolderPathsForMovedParent(string oldPath, string newPath);
        /// <summary>
        /// Every filter is optional. A call with no arguments passes orderBy local_path asc, with
        /// includeRoot, onlyChildrenOfSynced and includeRetriableErrors all false. orderBy is plain
        /// text, so a new value should follow the same column-and-direction form as the default.
        /// </summary>
        IReadOnlyCollection<FilesSyncRecord> GetAll(
            DateTimeOffset? retriableBefore = null,
            TStatus? filter = null,
            TargetType? targetType = null,
            TTransferType? transferType = null,
            int? count = null,
            string orderBy = "local_path asc",
            bool includeRoot = false,
            bool onlyChildrenOfSynced = false,
            bool includeRetriableErrors = false);

        TransferRemainingStats GetTransferRemainingStats();
        int GetReuploadRemaining();
        bool ResetLocalId(FilesSyncRecord record);
        /// <summary>
        /// The record is passed by ref, so the implementation may replace the caller's variable
        /// with another instance. The argument must therefore be a variable such as a local or
        /// field, not a property.
        /// </summary>
        bool GenerateLocalId(ref FilesSyncRecord record);

        /// <summary>
        /// Takes a sqlite-net TableMapping.Column, which ties this lookup to the SQLite table
        /// mapping of the records.
        /// </summary>
        IReadOnlyCollection<FilesSyncRecord> GetConflictingRecords(FilesSyncRecord record,
            TableMapping.Column constraintViolatedColumn);

        Amazon.CloudDrive.Infrastructure.State.Transfer.Stats.TransferStatsValue GetGlobalStats();

        IReadOnlyCollection<ExcludedFolderRecord> ListExcludedFolders();
        
        bool IsFolderExcluded(string folderPath);
        /// <summary>
        /// Unlike the file lookups above, these excluded-folder lookups carry no CanBeNull mark.
        /// </summary>
        ExcludedFolderRecord GetExcludedFolderByPath(string folderPath);
        ExcludedFolderRecord GetExcludedFolderByNodeId(string nodeId);
        
        bool PathHasExcludedChildren(string folderPath);
        
        bool DeleteRecord(ExcludedFolderRecord excludedFolder);
        /// <summary>
        /// The batch overload returns a single bool for the whole collection, not one per record.
        /// </summary>
        bool DeleteRecord(IEnumerable<ExcludedFolderRecord> excludedFolders);
        bool SaveRecord(ExcludedFolderRecord excludedFolder);
        
        DateTimeOffset? ExcludedFoldersLastModified { get; set; }

        /// <summary>
        /// These three take the ICloudDriveDatabase on each call instead of holding one, so the
        /// caller chooses which cloud database is passed.
        /// </summary>
        void ColdBootFilesTable(ICloudDriveDatabase cloudDb);
		List<Node> GetModifiedNodesAndPopulateNewDownloads(ICloudDriveDatabase cloudDb, bool checkForNewFolders);
        void ExcludeCloudFoldersInRoot(ICloudDriveDatabase cloudDb);
        
        IObservable<Unit> ExcludedFolderChanged { get; }
        IObservable<Model.StatusChanged> StatusChanged { get; }
        IObservable<string> ParentPathChanged { get; }
    }
}
