/*
 * Resolves every conflict in which the cloud-side rule is a DelinkRecordWhenNodeIsAutoPurgedRule,
 * whatever the local rule is.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
	[NullGuard(ValidationFlags.Arguments)]
	public class AutoPurgedNodeConflictRule : RuleConflictRule
	{
		private readonly IDependencyResolver _dependencyResolver;

		public AutoPurgedNodeConflictRule(IDependencyResolver dependencyResolver)
		{
			_dependencyResolver = dependencyResolver;
		}

		protected override Task<IRule> ChooseRule(ILocalRule localRule, ICloudRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
		{
			// The local rule is not checked, so this also matches when localRule is null. The
			// result is a DelinkRecordWhenNodeIsAutoPurgedRule from the resolver, not the
			// cloudRule argument.
			if (cloudRule is DelinkRecordWhenNodeIsAutoPurgedRule)
			{
				return Task.FromResult<IRule>(_dependencyResolver.GetService<DelinkRecordWhenNodeIsAutoPurgedRule>());
			}

			return Task.FromResult<IRule>(null);
		}
	}
}
