/*
 * Pairs a local-side UpdateCloudFileRule with a cloud-side DeleteLocalSyncedFileRule and inherits
 * the choice of an UploadFileRule.
 */
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
	public class DeleteLocalFileAndUpdateCloudFileConflictRule : DeleteLocalFileAndUpdateCloudFileBase<UpdateCloudFileRule>
	{
		public DeleteLocalFileAndUpdateCloudFileConflictRule(IDependencyResolver dependencyResolver) : base(dependencyResolver)
		{
		}
	}
}
