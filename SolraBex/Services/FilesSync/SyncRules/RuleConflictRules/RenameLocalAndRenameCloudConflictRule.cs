/*
 * Picks between two clashing rename rules by node version. The first type argument,
 * RenameCloudRuleBase, arrives as localRule, and RenameLocalRuleBase arrives as cloudRule.
 */
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class RenameLocalAndRenameCloudConflictRule : RuleConflictRule<RenameCloudRuleBase, RenameLocalRuleBase>
    {
        protected override Task<IRule> ChooseRule(RenameCloudRuleBase localRule, RenameLocalRuleBase cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord,
            CancellationToken cancellationToken)
        {
            // Without both nodes there is no version to compare, so localRule wins by default.
            if (cloudNode == null || lastSyncNode == null)
            {
                return Task.FromResult<IRule>(localRule);
            }

            // Example: cloud version 5 against last-synced 5 keeps localRule; a newer cloud
            // version, 6 against 5, picks cloudRule.
            return Task.FromResult(cloudNode.Version <= lastSyncNode.Version ? (IRule)localRule : cloudRule);
        }
    }
}
