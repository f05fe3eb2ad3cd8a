using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// This rule is used when we scan the Cloud in the startup phase.
    /// It doesn't make sense to call this for other Cloud Events, because any folder, older than the last sync, is
    /// already unselected by us, so this rule will not trigger.
    /// For other Cloud Events we only get Folders that are not selected, so we will also never get there.
    /// </summary>
    [NullGuard(ValidationFlags.Arguments)]
    public class UnselectProtectedFoldersRule : ICloudRule
    {
        private readonly IFilesSyncDatabase           _filesSyncDatabase;
        private readonly ILogger                      _logger;
        private readonly ISelectiveSyncService        _selectiveSyncService;
        private readonly IEventService                _eventService;

        
        public UnselectProtectedFoldersRule(
            IFilesSyncDatabase          filesSyncDatabase,
            ILogger                     logger,
            ISelectiveSyncService       selectiveSyncService,
            IEventService               eventService)
        {
            _filesSyncDatabase          = filesSyncDatabase;
            _logger                     = logger;
            _selectiveSyncService       = selectiveSyncService;
            _eventService               = eventService;
        }

        public Operation GetOperation(Node cloudNode, Node? lastSyncNode, FilesSyncRecord? fileSyncRecord)
        {
            if (cloudNode == null)
                throw new ArgumentNullException(nameof(cloudNode));

            // Same operation as for new cloud folders, but the exclusion is tagged ProtectedFolder
            // so the reason can be told apart later.
            return new UnselectFolderOperation(_filesSyncDatabase, _logger, _selectiveSyncService, _eventService, ExcludedFolderReason.ProtectedFolder)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };

        }

        /// <summary>
        /// Matches any protected folder, whatever the event source, record or customer setting, so
        /// protected folders are always excluded. A null node gives false rather than throwing.
        /// </summary>
        public Task<bool> IsMatch(Node? cloudNode, Node? lastSyncNode, FilesSyncRecord? fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            return Task.FromResult(cloudNode != null && cloudNode.Kind == "FOLDER" && cloudNode.ProtectedFolder);
        }
    }
}
