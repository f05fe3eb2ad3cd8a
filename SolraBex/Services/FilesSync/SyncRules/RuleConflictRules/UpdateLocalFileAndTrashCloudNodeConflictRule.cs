/*
 * Closes the base over UpdateLocalFileRule, so its clash with TrashCloudNodeRule resolves to
 * DownloadFileRule; the constructor rejects a null resolver, which the base stores unchecked.
 */
using System;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class UpdateLocalFileAndTrashCloudNodeConflictRule : UpdateLocalFileAndTrashCloudFileBase<UpdateLocalFileRule>

    {
        public UpdateLocalFileAndTrashCloudNodeConflictRule([NotNull] IDependencyResolver dependencyResolver) : base(dependencyResolver)
        {
            if (dependencyResolver == null) throw new ArgumentNullException(nameof(dependencyResolver));
        }
    }
}
