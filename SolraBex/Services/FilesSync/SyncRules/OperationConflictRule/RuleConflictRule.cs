/*
 * Decides what to do when a local rule and a cloud rule both match one item. CanHandleConflict
 * runs the subclass's ChooseRule and stores its answer in ChosenRule. GetOperation then asks that
 * stored rule for the operation, so it must follow a CanHandleConflict call on the same instance.
 * The generic subclass narrows both rules to concrete types before its own typed ChooseRule runs.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
  public abstract class RuleConflictRule : IRuleConflictRule
  {
    /// <summary>
    /// Holds the outcome of the latest CanHandleConflict call. Each call overwrites it, including
    /// with null when no rule was chosen.
    /// </summary>
    [AllowNull]
    public IRule ChosenRule { get; private set; }

    public async Task<bool> CanHandleConflict([AllowNull] ILocalRule localRule, [AllowNull] ICloudRule cloudRule,
      [AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord,
      CancellationToken cancellationToken)
    {
      ChosenRule = await ChooseRule(localRule, cloudRule, cloudNode, lastSyncNode, fileSyncRecord, cancellationToken)
        .ConfigureAwait(false);

      return ChosenRule != null;
    }

    [return: AllowNull]
    public Operation GetOperation([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord)
    {
      // Returns null when no rule was chosen, for example before any CanHandleConflict call or
      // after one that returned false.
      return ChosenRule?.GetOperation(cloudNode, lastSyncNode, fileSyncRecord);
    }

    [return: AllowNull]
    protected abstract Task<IRule> ChooseRule([AllowNull] ILocalRule localRule, [AllowNull] ICloudRule cloudRule,
      [AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken);
  }

  [NullGuard(ValidationFlags.Arguments)]
	public abstract class RuleConflictRule<T1, T2> : RuleConflictRule
    where T1 : class, ILocalRule
    where T2 : class, ICloudRule
	{

		[return: AllowNull]
		protected override Task<IRule> ChooseRule(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
		{
			if (localRule == null || cloudRule == null)
			{
				return Task.FromResult<IRule>(null);
			}

		  // The as-casts turn a rule of another type into null instead of throwing. For example,
		  // an UpdateCloudFileRule local rule paired with any cloud rule other than T2 leaves the
		  // conflict unhandled.
		  var localRuleT = localRule as T1;
		  var cloudRuleT = cloudRule as T2;

		  if (localRuleT == null || cloudRuleT == null)
		  {
		    return Task.FromResult<IRule>(null);
		  }

			return ChooseRule(localRuleT, cloudRuleT, cloudNode, lastSyncNode, fileSyncRecord, cancellationToken);
		}

    /// <summary>
    /// Determines if we can choose an operation (and the accompanying rule) based on the two conflicting rules.
    /// </summary>
    /// <param name="localRule">The local rule we evaluated</param>
    /// <param name="cloudRule">The cloud rule we evaluated</param>
    [return: AllowNull]
    protected abstract Task<IRule> ChooseRule([AllowNull] T1 localRule, [AllowNull] T2 cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken);
	}
}
