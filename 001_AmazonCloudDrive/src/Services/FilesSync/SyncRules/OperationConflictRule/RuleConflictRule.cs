using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
  /// <summary>
  /// Holds the rule picked during CanHandleConflict so that a later GetOperation call can build its
  /// operation.
  /// </summary>
  public abstract class RuleConflictRule : IRuleConflictRule
  {
    [AllowNull]
    public IRule ChosenRule { get; private set; }

    public async Task<bool> CanHandleConflict([AllowNull] ILocalRule localRule, [AllowNull] ICloudRule cloudRule,
      [AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord,
      CancellationToken cancellationToken)
    {
      // The choice is stored on the instance, so CanHandleConflict must run before GetOperation,
      // and one instance should not serve two conflicts at once.
      ChosenRule = await ChooseRule(localRule, cloudRule, cloudNode, lastSyncNode, fileSyncRecord, cancellationToken)
        .ConfigureAwait(false);

      return ChosenRule != null;
    }

    [return: AllowNull]
    public Operation GetOperation([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord)
    {
      // Returns null when no rule was chosen or CanHandleConflict was never called.
      return ChosenRule?.GetOperation(cloudNode, lastSyncNode, fileSyncRecord);
    }

    [return: AllowNull]
    protected abstract Task<IRule> ChooseRule([AllowNull] ILocalRule localRule, [AllowNull] ICloudRule cloudRule,
      [AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken);
  }
}
