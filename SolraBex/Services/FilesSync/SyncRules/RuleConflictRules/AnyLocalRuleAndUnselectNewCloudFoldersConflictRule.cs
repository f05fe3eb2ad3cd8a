/*
 * Lets a cloud-side UnselectNewCloudFoldersRule win over any non-null local rule for the same
 * item.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
  public class AnyLocalRuleAndUnselectNewCloudFoldersConflictRule : RuleConflictRule
  {
    protected override Task<IRule> ChooseRule(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode, Node lastSyncNode,
      FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
    {
      // Returns the passed-in cloudRule itself. A null local rule or any other cloud rule type
      // leaves the conflict unhandled.
      if (localRule != null && cloudRule is UnselectNewCloudFoldersRule)
      {
          return Task.FromResult((IRule)cloudRule);
      }

      return Task.FromResult<IRule>(null);
    }
  }
}
