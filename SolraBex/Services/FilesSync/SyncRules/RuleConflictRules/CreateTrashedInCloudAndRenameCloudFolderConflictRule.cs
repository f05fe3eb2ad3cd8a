/*
 * Closes the generic base over RenameCloudFolderRule as the local-side rule, so a clash with
 * TrashedInCloudUnsyncedFolderRule always resolves to that cloud rule.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class CreateTrashedInCloudAndRenameCloudFolderConflictRule : CreateTrashedInCloudAndUpdateCloudFolderBase<RenameCloudFolderRule>
    {
    }
}
