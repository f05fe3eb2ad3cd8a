/*
 * Resolves a clash between any local-side rule T and TrashedInCloudUnsyncedFileRule by returning
 * the cloud rule untouched; subclasses only choose T.
 */
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class
        UploadTrashedInCloudAndUpdateCloudFileBase<T> : RuleConflictRule<T, TrashedInCloudUnsyncedFileRule>
            where T : class, ILocalRule
    {
        protected override Task<IRule> ChooseRule(T localRule, TrashedInCloudUnsyncedFileRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // Nodes, record and the local rule are ignored, so the outcome never depends on
            // versions or status.
            return Task.FromResult<IRule>(cloudRule);
        }
    }
}
