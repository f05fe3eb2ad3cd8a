/*
 * Closes the base over RenameLocalFileRule, so its clash with TrashCloudNodeRule resolves to
 * DownloadFileRule; the constructor rejects a null resolver, which the base stores unchecked.
 */
using System;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class RenameLocalFileAndTrashCloudFileConflictRule : UpdateLocalFileAndTrashCloudFileBase<RenameLocalFileRule>
    {
        public RenameLocalFileAndTrashCloudFileConflictRule([NotNull] IDependencyResolver dependencyResolver) : base(dependencyResolver)
        {
            if (dependencyResolver == null) throw new ArgumentNullException(nameof(dependencyResolver));
        }
    }
}
