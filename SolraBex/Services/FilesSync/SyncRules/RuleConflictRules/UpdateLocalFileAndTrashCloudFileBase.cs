/*
 * Resolves a clash between TrashCloudNodeRule and a cloud-side rule T by dropping both and
 * answering with DownloadFileRule from the dependency resolver. The constructor is protected, so
 * only subclasses create it; they fix T and null-check the resolver.
 */
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class
        UpdateLocalFileAndTrashCloudFileBase<T> : RuleConflictRule<TrashCloudNodeRule, T>
            where T : class, ICloudRule
    {
        private readonly IDependencyResolver _dependencyResolver;

        protected UpdateLocalFileAndTrashCloudFileBase([NotNull] IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver;
        }

        protected override Task<IRule> ChooseRule(TrashCloudNodeRule localRule, T cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord,
            CancellationToken cancellationToken)
        {
            // Looked up on each call; the incoming rules, nodes and record are not consulted, so
            // every clash of this shape yields the same rule type.
            var updateLocalFileRule = _dependencyResolver.GetService<DownloadFileRule>();
            return Task.FromResult<IRule>(updateLocalFileRule);
        }
    }
}
