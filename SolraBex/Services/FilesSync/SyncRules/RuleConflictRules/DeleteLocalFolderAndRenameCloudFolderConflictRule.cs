/*
 * Closes the base over RenameCloudFolderRule, so this clash with DeleteLocalSyncedFolderRule
 * resolves to CreateCloudFolderRule.
 */
using System;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;

using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class DeleteLocalFolderAndRenameCloudFolderConflictRule : DeleteLocalFolderAndUpdateCloudFolderBase<RenameCloudFolderRule>
    {
        public DeleteLocalFolderAndRenameCloudFolderConflictRule([NotNull] IDependencyResolver dependencyResolver) : base(dependencyResolver)
        {
            // The base stores the resolver unchecked, so a null is rejected here, after the base
            // constructor has already run.
            if (dependencyResolver == null) throw new ArgumentNullException(nameof(dependencyResolver));
        }
    }
}
