/*
 * Settles a local-side TrashCloudNodeRule meeting a cloud-side
 * DeleteLocalUnselectedSyncedFileCloudRule by choosing a DeleteLocalSyncedFileRule from the
 * resolver. The base class has already checked both rule types and rejected nulls or mismatches
 * before this runs.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
	[NullGuard(ValidationFlags.Arguments)]
	public class DeleteLocalFileAndTrashCloudNodeConflictRule : RuleConflictRule<TrashCloudNodeRule, DeleteLocalUnselectedSyncedFileCloudRule>
	{
		private readonly IDependencyResolver _resolver;

		public DeleteLocalFileAndTrashCloudNodeConflictRule(IDependencyResolver resolver)
		{
			_resolver = resolver;
		}

		protected override Task<IRule> ChooseRule(TrashCloudNodeRule localRule, DeleteLocalUnselectedSyncedFileCloudRule cloudRule,
			Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
		{
			// The choice is fixed once both types have matched. The nodes, the record and the
			// cancellation token are not consulted.
			return Task.FromResult<IRule>(_resolver.GetService<DeleteLocalSyncedFileRule>());
		}
	}
}
