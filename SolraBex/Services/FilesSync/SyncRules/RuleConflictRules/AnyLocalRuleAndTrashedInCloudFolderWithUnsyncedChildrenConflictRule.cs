/*
 * Lets a cloud-side TrashedInCloudFolderWithUnsyncedChildrenRule win over whatever local rule also
 * matched the item.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
	public class AnyLocalRuleAndTrashedInCloudFolderWithUnsyncedChildrenConflictRule : RuleConflictRule
	{
		protected override Task<IRule> ChooseRule(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode, Node lastSyncNode,
			FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
		{
			// Both conditions are needed, so a null local rule leaves this unhandled. The chosen
			// rule is the same cloudRule instance that was passed in, not one from a resolver.
			if (localRule != null && cloudRule is TrashedInCloudFolderWithUnsyncedChildrenRule)
			{
					return Task.FromResult((IRule)cloudRule);
			}

			return Task.FromResult<IRule>(null);
		}
	}
}
