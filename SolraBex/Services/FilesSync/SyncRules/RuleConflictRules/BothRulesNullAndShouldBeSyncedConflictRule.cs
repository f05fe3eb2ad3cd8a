/*
 * Handles the case where neither a local nor a cloud rule matched by returning a nested rule that
 * marks the sync record as synced. ChooseRule pulls that rule from the dependency resolver. The
 * nested rule's GetOperation then wraps the database, logger, nodes and record into a
 * SetStatusToSyncedOperation for the caller. Null comes back whenever neither condition holds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;

using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
    public class BothRulesNullAndShouldBeSyncedConflictRule : RuleConflictRule
    {
        private readonly IDependencyResolver _dependencyResolver;

        public BothRulesNullAndShouldBeSyncedConflictRule([NotNull] IDependencyResolver dependencyResolver)
        {
            if (dependencyResolver == null) throw new ArgumentNullException(nameof(dependencyResolver));
            _dependencyResolver = dependencyResolver;
        }

        protected override Task<IRule> ChooseRule(
            ILocalRule localRule,
            ICloudRule cloudRule,
            Node cloudNode,
            Node lastSyncNode,
            FilesSyncRecord fileSyncRecord,
            CancellationToken cancellationToken)
        {
            // A matching rule on either side makes this return null at once.
            if (localRule == null && cloudRule == null)
            {
                // Any record not yet in Synced status gets the rule; a null record fails this test
                // and also fails the next one.
                if (fileSyncRecord != null && fileSyncRecord.Status != SyncStatus.Synced)
                {
                    return Task.FromResult<IRule>(_dependencyResolver.GetService<SetStatusToSyncedRule>());
                }
                // Example: a Synced record with cloudNode != lastSyncNode yields the same rule
                // again, while equal nodes fall through to null.
                if (cloudNode != lastSyncNode && fileSyncRecord?.Status == SyncStatus.Synced)
                {
                    return Task.FromResult<IRule>(_dependencyResolver.GetService<SetStatusToSyncedRule>());
                }
            }

            return Task.FromResult<IRule>(null);
        }

        /// <summary>
        /// Obtained from the resolver, so its database and logger come from registration; both are
        /// required.
        /// </summary>
        public class SetStatusToSyncedRule : IRule
        {
            private readonly IFilesSyncDatabase _filesSyncDatabase;
            private readonly Serilog.ILogger _logger;

            public SetStatusToSyncedRule([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] Serilog.ILogger logger)
            {
                if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
                if (logger == null) throw new ArgumentNullException(nameof(logger));

                _filesSyncDatabase = filesSyncDatabase;
                _logger = logger;
            }

            [NotNull]
            public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [NotNull] FilesSyncRecord fileSyncRecord)
            {
                if (fileSyncRecord == null) throw new ArgumentNullException(nameof(fileSyncRecord));

                // Each call builds a new operation; the nodes may be null but the record may not.
                return new SetStatusToSyncedOperation(_filesSyncDatabase, _logger)
                {
                    CloudNode = cloudNode,
                    LastSyncNode = lastSyncNode,
                    FileRecord = fileSyncRecord
                };
            }
        }
    }
}
