/*
 * Resolves a clash between any local-side rule T and TrashedInCloudUnsyncedFolderRule by always
 * keeping the cloud rule; subclasses only fix T.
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
        CreateTrashedInCloudAndUpdateCloudFolderBase<T> : RuleConflictRule<T, TrashedInCloudUnsyncedFolderRule>
            where T : class, ILocalRule
    {
        protected override Task<IRule> ChooseRule(T localRule, TrashedInCloudUnsyncedFolderRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // The local rule, both nodes and the record are ignored; the cloud rule instance
            // passed in is returned as is.
            return Task.FromResult<IRule>(cloudRule);
        }
    }
}
