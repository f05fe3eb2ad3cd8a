/*
 * Handles records retried for reupdate whose local file is gone. It matches when RetryReason is
 * Reupdate and LocalPath is null or does not exist, records a health metric, and binds to a
 * late-bound IgnoredRecordOperation. It is the opposite of ReupdateRule, which applies the same
 * retry check with the reverse existence test, so at most one of the two matches a given record.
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
    public class IgnoreUnavailableReupdateRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public IgnoreUnavailableReupdateRule(LateBound<IgnoredRecordOperation> op, IFileSystem fileSystem) : base(op)
        {
            _fileSystem = fileSystem;
        }
        
        public override Task<bool> IsMatch([CanBeNull]Node cloudNode, [CanBeNull]Node lastSyncNode, [CanBeNull]FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null record makes the left side null, which is not equal to Reupdate, so null
            // records return false here.
            if (fileSyncRecord?.RetryReason != RetryReason.Reupdate)
            {
                return TaskConstants.False;
            }

            // An existing file belongs to ReupdateRule, so this rule steps aside.
            if (fileSyncRecord?.LocalPath != null && _fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return TaskConstants.False;
            }
            
            // Counts one "local content not found" event before reporting the match.
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.SyncLocalContentNotFound,1, null, LogEventLevel.Information);
            return TaskConstants.True;

        }
    }
}
