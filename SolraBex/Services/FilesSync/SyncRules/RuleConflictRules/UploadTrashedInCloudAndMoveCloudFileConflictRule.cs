/*
 * Closes the generic base over MoveCloudRuleBase as the local-side rule, so a clash with
 * TrashedInCloudUnsyncedFileRule always resolves to that cloud rule.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class UploadTrashedInCloudAndMoveCloudFileConflictRule : UploadTrashedInCloudAndUpdateCloudFileBase<MoveCloudRuleBase>
    {
    }
}
