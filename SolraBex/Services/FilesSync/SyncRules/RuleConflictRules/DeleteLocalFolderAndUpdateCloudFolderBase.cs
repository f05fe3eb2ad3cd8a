/*
 * Resolves a clash between a local-side rule T and DeleteLocalSyncedFolderRule by discarding both
 * and answering with CreateCloudFolderRule, which the dependency resolver supplies. Only the
 * subclasses fix T and reject a null resolver.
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
    public abstract class
        DeleteLocalFolderAndUpdateCloudFolderBase<T> : RuleConflictRule<T, DeleteLocalSyncedFolderRule>
            where T : class, ILocalRule
    {
        private readonly IDependencyResolver _dependencyResolver;

        protected DeleteLocalFolderAndUpdateCloudFolderBase([NotNull] IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver;
        }

        protected override Task<IRule> ChooseRule(T localRule, DeleteLocalSyncedFolderRule cloudRule, Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, CancellationToken cancellationToken)
        {
            // Looked up on every call rather than held in a field, so the rule comes from whatever
            // is registered at call time; the incoming rules, nodes and record play no part.
            var createCloudFolderRule = _dependencyResolver.GetService<CreateCloudFolderRule>();
            return Task.FromResult<IRule>(createCloudFolderRule);
        }
    }
}
