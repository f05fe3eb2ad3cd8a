/*
 * Closes the base over UpdateCloudFileRule, so that clash resolves to
 * TrashedInCloudUnsyncedFileRule.
 */
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class UploadTrashedInCloudAndUpdateCloudFileConflictRule : UploadTrashedInCloudAndUpdateCloudFileBase<UpdateCloudFileRule>
    {
    }
}
