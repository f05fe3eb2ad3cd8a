/*
 * Handles a local-side MoveCloudRuleBase rule meeting a cloud-side DeleteLocalSyncedFileRule, and
 * the inherited choice resolves an UploadFileRule.
 */
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
	public class DeleteLocalFileAndMoveCloudFileConflictRule : DeleteLocalFileAndUpdateCloudFileBase<MoveCloudRuleBase>
	{
		public DeleteLocalFileAndMoveCloudFileConflictRule(IDependencyResolver dependencyResolver) : base(dependencyResolver)
		{
		}
	}
}
