/*
 * Pairs a local-side RenameCloudFileRule with a cloud-side DeleteLocalSyncedFileRule. All matching
 * and choosing is inherited, so such a conflict resolves to an UploadFileRule from the dependency
 * resolver.
 */
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
	public class DeleteLocalFileAndRenamedCloudFileConflictRule : DeleteLocalFileAndUpdateCloudFileBase<RenameCloudFileRule>
	{
		public DeleteLocalFileAndRenamedCloudFileConflictRule(IDependencyResolver dependencyResolver)
			: base(dependencyResolver)
		{
		}
	}
}
