/*
 * Settles the conflict between a local-side UpdateCloudFileRule and a cloud-side
 * UpdateLocalFileRule by choosing the local-side kind, an UpdateCloudFileRule.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
	[NullGuard(ValidationFlags.Arguments)]
	public class UpdateBothOnLocalAndCloudConflictRule : RuleConflictRule<UpdateCloudFileRule, UpdateLocalFileRule>
	{
		private readonly IDependencyResolver _dependencyResolver;

		public UpdateBothOnLocalAndCloudConflictRule(IDependencyResolver dependencyResolver)
		{
			_dependencyResolver = dependencyResolver;
		}

		protected override Task<IRule> ChooseRule(UpdateCloudFileRule localRule, UpdateLocalFileRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord,
			CancellationToken cancellationToken)
		{
			// Takes an UpdateCloudFileRule from the resolver instead of returning the localRule
			// argument. The nodes and the record play no part in the choice.
			var updateCloudFIleRule = _dependencyResolver.GetService<UpdateCloudFileRule>();

			return Task.FromResult<IRule>(updateCloudFIleRule);
		}
	}
}
