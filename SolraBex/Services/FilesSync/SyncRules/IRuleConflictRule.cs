/*
 * A rule that can settle a clash between a local rule and a cloud rule. CanHandleConflict receives
 * both rules plus the node and record context. ChosenRule may be null, so check it before use.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    public interface IRuleConflictRule : IRule
    {
        Task<bool> CanHandleConflict(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode,
            Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken);

        [CanBeNull] IRule ChosenRule { get; }
    }
}
