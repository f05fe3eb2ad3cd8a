/*
 * Decides whether a cloud node that the base rule accepts also has a file record in the sync
 * database, and pairs that case with a DeleteRecordOperation. The base check runs first, and only
 * when it passes is the database looked up by the node's id. The operation, selective sync
 * service, file system, path mapper and metadata all go to the base class, while the database is
 * kept here for that lookup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class DeleteFileRecordUnselectedNeverDownloadedRule : UnselectedNeverDownloadedBase
    {
        /// <summary>
        /// Used only in IsMatch, to find the stored record for a cloud node id.
        /// </summary>
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        public DeleteFileRecordUnselectedNeverDownloadedRule([NotNull] LateBound<DeleteRecordOperation> op,
            [NotNull] ISelectiveSyncService selectiveSyncService, [NotNull] IFilesSyncDatabase filesSyncDatabase, 
            [NotNull] IFileSystem fileSystem, [NotNull] ISyncPathMapper syncPathMapper, [NotNull] IFilesSyncMetadata filesSyncMetadata)
            : base(op, selectiveSyncService, fileSystem, syncPathMapper, filesSyncMetadata)
        {
            // These checks run after the base constructor has already received the same arguments,
            // because C# runs the base call first.
            if (op == null)
                throw new ArgumentNullException("op");
            if (selectiveSyncService == null)
                throw new ArgumentNullException("selectiveSyncService");
            if (filesSyncDatabase == null)
                throw new ArgumentNullException("filesSyncDatabase");
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            if (syncPathMapper == null)
                throw new ArgumentNullException("syncPathMapper");
            if (filesSyncMetadata == null)
                throw new ArgumentNullException("filesSyncMetadata");
            
            _filesSyncDatabase = filesSyncDatabase;
        }

        public override async Task<bool> IsMatch([NotNull] Node cloudNode, [CanBeNull] Node lastSyncNode, 
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                throw new ArgumentNullException("cloudNode");

            // The base check runs first, so the database is queried only for nodes it has already
            // accepted.
            bool match = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            if (!match)
                return false;

            // A match needs an existing record for the node id, and a null result makes the rule
            // decline.
            return _filesSyncDatabase.GetFileByNodeId(cloudNode.NodeId) != null;
        }
    }
}
