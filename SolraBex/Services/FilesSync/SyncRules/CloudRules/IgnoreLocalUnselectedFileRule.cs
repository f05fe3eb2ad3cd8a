/*
 * Marks an unselected file's record as ignored, with one exception. If the local file at the
 * node's mapped path already has the cloud MD5, the record is set to synced, and the rule declines
 * to match unless the event is a NotSelected change. Folder records, missing records and delete
 * events never match.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class IgnoreLocalUnselectedFileRule : IgnoreLocalUnselectedRuleBase
    {
        private readonly ISyncPathMapper _syncPathMapper;

        public IgnoreLocalUnselectedFileRule([AllowNull] LateBound<IgnoredRecordOperation> op,
            [AllowNull] ISelectiveSyncService selectiveSyncService,
            [AllowNull] ISyncPathMapper syncPathMapper)
            : base(op, selectiveSyncService)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
            if (syncPathMapper == null) throw new ArgumentNullException(nameof(syncPathMapper));
            _syncPathMapper = syncPathMapper;
        }

        public override async Task<bool> IsMatch([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null) return false;

            // Deletes are left to other rules even for unselected items.
            if (syncEvent.ChangeType == ChangeType.Delete) return false;

            if (fileSyncRecord.TargetType == TargetType.File)
            {
                var unselected = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken)
                    .ConfigureAwait(false);
                // The content check applies only when the record belongs to this same node;
                // otherwise the base result stands unchanged.
                if (unselected && cloudNode != null && fileSyncRecord.NodeId == cloudNode.NodeId)
                {
                    var localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
                    // A record whose stored path differs from where the node now maps is not
                    // compared, because the hash would describe a different file.
                    if (localPath == fileSyncRecord.LocalPath)
                    {
                        try
                        {
                            using (var filestream = File.OpenRead(localPath))
                            {
                                var localMd5 = filestream.ToHashString(cancellationToken);
                                if (localMd5 == cloudNode?.ContentProperties.MD5)
                                {
                                    // Changes the caller's record in place; these changes stay on
                                    // the object even when the method still returns true below.
                                    fileSyncRecord.Md5 = localMd5;
                                    fileSyncRecord.CloudStatus = CloudStatus.Synced;
                                    if (syncEvent.ChangeType != ChangeType.NotSelected) return false;
                                }
                            }
                        }
                        catch (Exception ex) when (ex.IsFilePermissionOrIOException()) { }
                    }
                }

                // Also reached when reading or hashing fails with an IO or permission error, which
                // is swallowed so that the base decision is used.
                return unselected;
            }

            return false;
        }
    }
}
