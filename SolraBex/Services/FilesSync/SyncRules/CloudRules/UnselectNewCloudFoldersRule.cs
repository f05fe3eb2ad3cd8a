/*
 * Decides whether a folder found in the cloud should be excluded from syncing because it is new,
 * and builds the operation that unselects it. IsMatch runs cheap checks first (node kind, the
 * customer setting, event source, absence of a sync record), then fetches the root node, then
 * defers to the base rule, and finally looks at the local disk. When it matches, GetOperation
 * creates an UnselectFolderOperation tagged with the new-cloud-folder reason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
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
    /// For other Cloud Events we never get new Root Folders
    /// </summary>
    [NullGuard(ValidationFlags.Arguments)]
    public class UnselectNewCloudFoldersRule : CreateLocalRuleBase
    {
        private readonly INodeService                 _nodeService;
        /// <summary>
        /// Used in IsMatch to turn the cloud node into the local path that is checked for
        /// existence.
        /// </summary>
        private readonly ISyncPathMapper              _syncPathMapper;
        /// <summary>
        /// The database, logger, selective sync and event services are not used by the checks; they
        /// are only passed into each UnselectFolderOperation.
        /// </summary>
        private readonly IFilesSyncDatabase           _filesSyncDatabase;
        private readonly ILogger                      _logger;
        private readonly ISelectiveSyncService        _selectiveSyncService;
        private readonly IEventService                _eventService;
        private readonly ICustomerSettings            _customerSettings;
        private readonly IFileSystem                  _fileSystem;

        /// <summary>
        /// The late-bound operation, file system, path mapper and selective sync service are also
        /// handed to CreateLocalRuleBase.
        /// </summary>
        public UnselectNewCloudFoldersRule(
            LateBound<UnselectFolderOperation> op, 
            INodeService                nodeService,
            ISyncPathMapper             syncPathMapper,
            IFilesSyncDatabase          filesSyncDatabase,
            ILogger                     logger,
            ISelectiveSyncService       selectiveSyncService,
            IEventService               eventService,
            ICustomerSettings           customerSettings,
            IFileSystem                 fileSystem)
            : base(op,fileSystem, syncPathMapper,selectiveSyncService)
        {
            _nodeService                = nodeService;
            _syncPathMapper             = syncPathMapper;
            _filesSyncDatabase          = filesSyncDatabase;
            _logger                     = logger;
            _selectiveSyncService       = selectiveSyncService;
            _eventService               = eventService;
            _customerSettings           = customerSettings;
            _fileSystem                 = fileSystem;
        }

        public override async Task<bool> IsMatch(Node? cloudNode, Node? lastSyncNode, FilesSyncRecord? fileRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                return false;

            if (cloudNode.Kind != "FOLDER")
                return false;

            // With the setting off, new cloud folders are never unselected by this rule.
            if (!_customerSettings.ExcludeNewCloudFolders)
                return false;

            // EventSource is tested as a flag, so an event carrying the CloudDrive bit together
            // with other bits still passes.
            if((syncEvent.EventSource & EventSource.CloudDrive) != EventSource.CloudDrive)
                return false;

            // A node that already has a sync record is known to sync, so only folders without a
            // record count as new.
            if (fileRecord != null)
                return false;
            
            //We are only interested in the Root folder.
            var rootNode = await _nodeService.GetRootNode().ConfigureAwait(false);
            // Only direct children of the root qualify; a folder nested one level deeper has a
            // different first parent and is skipped.
            if (cloudNode.GetFirstParent() != rootNode.NodeId)
                return false;

            var isMatch = await base.IsMatch(cloudNode, lastSyncNode, fileRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            // Matches only when the base rule agrees and nothing exists yet at the mapped local
            // path, so a folder already present on disk stays selected.
            return isMatch & !_fileSystem.Exists(await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false));
        }

        public override Operation GetOperation(Node cloudNode, Node? lastSyncNode, FilesSyncRecord? fileSyncRecord)
        {
            if (cloudNode == null)
                throw new ArgumentNullException(nameof(cloudNode));

            // The reason value tells later code why the folder was excluded, distinguishing it
            // from protected-folder exclusions.
            return new UnselectFolderOperation(_filesSyncDatabase, _logger, _selectiveSyncService, _eventService, ExcludedFolderReason.NewCloudFolder)
            {
                CloudNode     = cloudNode,
                LastSyncNode  = lastSyncNode,
                FileRecord    = fileSyncRecord
            };
        }
    }
}
