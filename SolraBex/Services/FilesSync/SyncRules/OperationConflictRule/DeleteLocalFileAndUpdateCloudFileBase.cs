/*
 * Resolves conflicts where a local-side rule of type T meets a cloud-side
 * DeleteLocalSyncedFileRule. The generic base reaches this ChooseRule only after both rules are
 * non-null and of those types, and the answer is then always an UploadFileRule. Subclasses only
 * fix T and pass the resolver through.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule
{
  [NullGuard(ValidationFlags.Arguments)]
  public abstract class
    DeleteLocalFileAndUpdateCloudFileBase<T> : RuleConflictRule<T, DeleteLocalSyncedFileRule> where T : class, ILocalRule
  {
    readonly IDependencyResolver _dependencyResolver;

    protected DeleteLocalFileAndUpdateCloudFileBase(IDependencyResolver dependencyResolver)
    {
      _dependencyResolver = dependencyResolver;
    }

    protected override Task<IRule> ChooseRule(T localRule, DeleteLocalSyncedFileRule cloudRule,
      [AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord,
      CancellationToken cancellationToken)
    {
      // The rule is resolved on each call, and the given rules, nodes and record do not affect the
      // choice.
      var uploadFileRule = _dependencyResolver.GetService<UploadFileRule>();

      return Task.FromResult<IRule>(uploadFileRule);
    }
  }
}
