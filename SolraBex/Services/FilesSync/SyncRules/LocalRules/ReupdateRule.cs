/*
 * Matches records retried for reupdate whose local file still exists, so the content can be sent
 * again through a late-bound ReupdateOperation. Each match adds a health metric. It pairs with
 * IgnoreUnavailableReupdateRule, which takes the same records when the file is missing.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class ReupdateRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public ReupdateRule(LateBound<ReupdateOperation> op, IFileSystem fileSystem) : base(op)
        {
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Null records and other retry reasons stop here. A null compares as not equal to
            // Reupdate.
            if (fileSyncRecord?.RetryReason != RetryReason.Reupdate)
            {
                return TaskConstants.False;
            }

            // A null path or a missing file means there is nothing to reupload, so the ignore rule
            // takes the record instead.
            if (fileSyncRecord?.LocalPath == null || !_fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return TaskConstants.False;
            }

            // Counts one "local content found" event before reporting the match.
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.SyncLocalContentFound,1, null, LogEventLevel.Information);
            return TaskConstants.True;
        }
    }
}
