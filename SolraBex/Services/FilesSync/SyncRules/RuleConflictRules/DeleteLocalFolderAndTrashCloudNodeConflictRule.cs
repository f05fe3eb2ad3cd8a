/*
 * Settles a local-side TrashCloudNodeRule meeting a cloud-side
 * DeleteLocalUnselectedSyncedFolderCloudRule by choosing a DeleteLocalSyncedFolderRule. This is
 * the folder counterpart of the file rule with the same pairing, and the base class has already
 * filtered out nulls and other rule types.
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
  public class DeleteLocalFolderAndTrashCloudNodeConflictRule : RuleConflictRule<TrashCloudNodeRule, DeleteLocalUnselectedSyncedFolderCloudRule>
  {
		private readonly IDependencyResolver _resolver;

		public DeleteLocalFolderAndTrashCloudNodeConflictRule(IDependencyResolver resolver)
		{
			_resolver = resolver;
		}

    protected override Task<IRule> ChooseRule(TrashCloudNodeRule localRule, DeleteLocalUnselectedSyncedFolderCloudRule cloudRule,
      Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
    {
			// The choice comes from the resolver and is fixed once both types match. The nodes,
			// the record and the token are ignored.
			return Task.FromResult<IRule>(_resolver.GetService<DeleteLocalSyncedFolderRule>());
    }
  }
}
