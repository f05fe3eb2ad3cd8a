/*
 * Picks the single sync operation to run for one item, given its current cloud node, the node as
 * last synced, its sync record (any of which may be null) and the triggering event. The local and
 * cloud rule lists are each scanned for the first rule whose IsMatch succeeds. The conflict rules
 * then get a chance to claim that pair. The operation comes from the claiming conflict rule, else
 * the local rule, else the cloud rule, falling back to DoNothingRule when none produces one. For
 * database events whose chosen operation would change the record's transfer type, the result is
 * replaced by a FixTransferTypeOperation.
 */
namespace Amazon.CloudDrive.Services.FilesSync.SyncResolver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Amazon.CloudDrive.Services.CloudDrive.Model;
    using Amazon.CloudDrive.Services.FilesSync.Model;
    using Amazon.CloudDrive.Services.FilesSync.Operations;
    using Amazon.CloudDrive.Services.FilesSync.SyncRules;
    using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;

    using JetBrains.Annotations;

    using Serilog;

    using CloudRules = Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
    using LocalRules = Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
    using OperationConflictRule = Amazon.CloudDrive.Services.FilesSync.SyncRules.OperationConflictRule;
    using RuleConflictRules = Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules;
    using ShortCircuitRules = Amazon.CloudDrive.Services.FilesSync.SyncRules.ShortCircuitRules;

    /// <inheritdoc />
    public class Resolver : IResolver
    {
        /// <summary>
        /// The Cloud rule types.
        /// </summary>
        public static readonly Type[] CloudRuleTypes =
            {
                typeof(ShortCircuitRules.ResetRecordRule),
                typeof(CloudRules.UnselectProtectedFoldersRule),
                typeof(CloudRules.UnselectNewCloudFoldersRule),
                typeof(LocalRules.DeleteErroredRecordRule),
                typeof(CloudRules.DoNothingWithOrphanNodeRule),
                typeof(LocalRules.SetErroredWhenPathContainsIllegalCharactersRule),
                typeof(CloudRules.SetErroredWhenNodeCollidesWithLocalPathRule),
                typeof(LocalRules.SetErroredWhenHasIOErrorRule),
                typeof(CloudRules.PendingNodeWithNoLocalFileRule),
                typeof(CloudRules.CloudNoChangeRule),
                typeof(CloudRules.AvailableNodeWithTrashedParentRule),
                typeof(CloudRules.DoNothingWithUnavailableNodeNeverBeforeSeenRule),
                typeof(CloudRules.DeleteFileRecordUnselectedNeverDownloadedRule),
                typeof(CloudRules.UpdateExcludedFolderRecordRule),
                typeof(CloudRules.DoNothingWithUnselectedNodeRule),
                typeof(CloudRules.DelinkRecordWhenNodeIsAutoPurgedRule),
                typeof(CloudRules.DeleteLocalUnselectedSyncedFileCloudRule),
                typeof(CloudRules.DeleteLocalUnselectedSyncedFolderCloudRule),
                typeof(CloudRules.TrashedInCloudUnsyncedFileRule),
                typeof(CloudRules.TrashedInCloudUnsyncedFolderRule),
                typeof(CloudRules.TrashedInCloudFolderWithUnsyncedChildrenRule),
                typeof(CloudRules.DeleteTrashedInCloudRecordRule),
                typeof(CloudRules.DeleteLocalSyncedFileRule),
                typeof(CloudRules.DeleteLocalSyncedFolderRule),
                typeof(CloudRules.UpdateLocalFileRule),
                typeof(CloudRules.MoveLocalFileRule),
                typeof(CloudRules.MoveLocalFolderRule),
                typeof(CloudRules.RenameLocalFileRule),
                typeof(CloudRules.RenameLocalFolderRule),
                typeof(CloudRules.DownloadFileRule),
                typeof(CloudRules.CreateLocalFolderRule)
            };

        /// <summary>
        ///     The local rule types.
        /// </summary>
        public static readonly Type[] LocalRuleTypes =
            {
                typeof(ShortCircuitRules.ResetRecordRule),
                typeof(DeleteErroredRecordRule),
                typeof(ReupdateRule),
                typeof(IgnoreUnavailableReupdateRule),
                typeof(CloudRules.SetErroredWhenPathConflictsWithProtectedFolderRule),
                typeof(SetErroredWhenPathContainsIllegalCharactersRule),
                typeof(CloudRules.SetErroredWhenNodeCollidesWithLocalPathRule),
                typeof(SetErroredWhenHasIOErrorRule),
                typeof(PreProcessErroredRecordRule),
                typeof(ColdBootPreProcessingRule),
                typeof(DeleteEventFromFileSystemWatcherRule),
                typeof(RenameEventForMissingFileFromSystemWatcherRule),
                typeof(LocalNoChangeRule),
                typeof(LocalNoChangeForIgnoredPathRule),
                typeof(DelinkedRecordRule),
                typeof(SyncUnselectedFolderRule),
                typeof(UnignoreSelectedRecordRule),
                typeof(IgnoredRecordRule),
                typeof(CloudRules.MoveCloudFolderRule),
                typeof(CloudRules.RenameCloudFolderRule),
                typeof(CloudRules.DeleteLocalUnselectedSyncedFileRule),
                typeof(CloudRules.DeleteLocalUnselectedSyncedFolderRule),
                typeof(DeleteFileRecordUnselectedLocalDeleteRule),
                typeof(CloudRules.IgnoreLocalUnselectedFileRule),
                typeof(CloudRules.IgnoreLocalUnselectedFolderRule),
                typeof(TrashCloudNodeRule),
                typeof(CloudRules.MoveCloudFileRule),
                typeof(CloudRules.RenameCloudFileRule),
                typeof(UpdateCloudFileRule),
                typeof(UpdateFileSystemInfoRule),
                typeof(UploadFileRule),
                typeof(CreateCloudFolderRule)
            };

        /// <summary>
        /// The operation conflict rule types.
        /// </summary>
        public static readonly Type[] OperationConflictRuleTypes =
            {
                typeof(RuleConflictRules.BothRulesNullAndNonEmptyFolderShouldBeWaitingConflictRule),
                typeof(RuleConflictRules.BothRulesNullAndShouldBeSyncedConflictRule),
                typeof(RuleConflictRules.AnyLocalRuleAndUnselectNewCloudFoldersConflictRule),
                typeof(RuleConflictRules.RenameLocalAndRenameCloudConflictRule),
                typeof(RuleConflictRules.MoveLocalAndMoveCloudConflictRule),
                typeof(OperationConflictRule.UpdateBothOnLocalAndCloudConflictRule),
                typeof(RuleConflictRules.AutoPurgedNodeConflictRule),
                typeof(RuleConflictRules.AnyLocalRuleAndTrashedInCloudFolderWithUnsyncedChildrenConflictRule),
                typeof(RuleConflictRules.UploadTrashedInCloudAndUpdateCloudFileConflictRule),
                typeof(RuleConflictRules.UploadTrashedInCloudAndRenameCloudFileConflictRule),
                typeof(RuleConflictRules.UploadTrashedInCloudAndMoveCloudFileConflictRule),
                typeof(RuleConflictRules.CreateTrashedInCloudAndRenameCloudFolderConflictRule),
                typeof(RuleConflictRules.CreateTrashedInCloudAndMoveCloudFolderConflictRule),
                typeof(OperationConflictRule.DeleteLocalFileAndUpdateCloudFileConflictRule),
                typeof(OperationConflictRule.DeleteLocalFileAndRenamedCloudFileConflictRule),
                typeof(OperationConflictRule.DeleteLocalFileAndMoveCloudFileConflictRule),
                typeof(RuleConflictRules.DeleteLocalFolderAndMoveCloudFolderConflictRule),
                typeof(RuleConflictRules.DeleteLocalFolderAndRenameCloudFolderConflictRule),
                typeof(RuleConflictRules.MoveLocalFileAndTrashCloudFileConflictRule),
                typeof(RuleConflictRules.RenameLocalFileAndTrashCloudFileConflictRule),
                typeof(RuleConflictRules.UpdateLocalFileAndTrashCloudNodeConflictRule),
                typeof(RuleConflictRules.DeleteLocalFileAndTrashCloudNodeConflictRule),
                typeof(RuleConflictRules.DeleteLocalFolderAndTrashCloudNodeConflictRule)
            };

        /// <summary>
        /// Cloud-side rules, tried in list order; the first match wins, so position sets priority.
        /// </summary>
        private readonly IReadOnlyList<ICloudRule> _cloudRules;

        /// <summary>
        /// Last-resort rule whose operation is used when no conflict, local or cloud rule yields an
        /// operation.
        /// </summary>
        private readonly DoNothingRule _doNothingRule;

        /// <summary>
        /// Used only in GetOperation to replace an operation whose transfer type differs from the
        /// record's when the event came from the database.
        /// </summary>
        private readonly FixTransferTypeRule _fixTransferTypeRule;

        private readonly Serilog.ILogger _logger;

        /// <summary>
        /// Local-side rules, tried in list order; the first match wins, so position sets priority.
        /// </summary>
        private readonly IReadOnlyList<ILocalRule> _localRules;

        /// <summary>
        /// Rules that decide whether a particular pairing of local and cloud rule needs special
        /// handling; the first that claims the pair is used.
        /// </summary>
        private readonly IReadOnlyList<IRuleConflictRule> _conflictRules;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="localRules">
        ///     The local rules.
        /// </param>
        /// <param name="cloudRules">
        ///     The cloud rules.
        /// </param>
        /// <param name="operationConflictRules">
        ///     The operation conflict rules.
        /// </param>
        /// <param name="logger">
        ///     The logger.
        /// </param>
        /// <param name="doNothingRule">
        ///     The do nothing rule.
        /// </param>
        /// <param name="fixTransferTypeRule">
        ///     The fix transfer type rules.
        /// </param>
        public Resolver(
            [NotNull] List<ILocalRule> localRules, 
            [NotNull] List<ICloudRule> cloudRules,
            [NotNull] List<IRuleConflictRule> operationConflictRules, 
            [NotNull] Serilog.ILogger logger, 
            [NotNull] DoNothingRule doNothingRule,
            [NotNull] FixTransferTypeRule fixTransferTypeRule)
        {
            // The lists are stored as passed, not copied, so the order the caller built them in is
            // the order rules are tried.
            this._localRules = localRules ?? throw new ArgumentNullException(nameof(localRules));
            this._cloudRules = cloudRules ?? throw new ArgumentNullException(nameof(cloudRules));
            this._conflictRules = operationConflictRules ?? throw new ArgumentNullException(nameof(operationConflictRules));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._doNothingRule = doNothingRule ?? throw new ArgumentNullException(nameof(doNothingRule));
            this._fixTransferTypeRule = fixTransferTypeRule ?? throw new ArgumentNullException(nameof(fixTransferTypeRule));
        }

        /// <inheritdoc />
        public async Task<Operation> GetOperation(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord filesSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Both the local and cloud searches always run, one after the other, so each list is
            // evaluated even when the other already matched.
            var localRule = await this.GetMatchingRule(this._localRules, cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            // May be null when no cloud rule matches or when every matching candidate threw.
            var cloudRule = await this.GetMatchingRule(this._cloudRules, cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);

            // Conflict rules receive the local and cloud matches even when one or both are null,
            // so a conflict rule can claim the case where neither side matched.
            IRule rule = await this.ResolveOperationConflict(this._conflictRules, localRule, cloudRule, cloudNode, lastSyncNode, filesSyncRecord, cancellationToken).ConfigureAwait(false);

            // A conflict rule that matched but returns no operation does not end the search;
            // control falls through to the local rule.
            Operation result = rule?.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
            if (result == null)
            {
                // The local rule is preferred over the cloud rule when no conflict rule produced
                // an operation.
                rule = localRule;
                result = rule?.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
            }

            // Reached with a null result when the local rule is null or its GetOperation returned
            // null.
            if (result == null)
            {
                // The cloud rule is consulted last among the matched rules.
                rule = cloudRule;
                result = rule?.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
            }

            // BUSINESS LOGIC: We will not allow any modifications made against a
            // Sync Record that hasn't been reflected in the database yet until
            // we see that change from the database.
            if (syncEvent.EventSource.HasFlag(EventSource.Database) 
                && filesSyncRecord != null 
                && result != null 
                && filesSyncRecord.TransferType != result.TransferType)
            {
                // For example, if the record holds transfer type A and the chosen operation
                // carries type B, B is kept here so the replacement operation can carry it while
                // the original operation is discarded.
                var transferType = result.TransferType;
                // Updating rule as well keeps the debug log naming the rule that produced the
                // returned operation.
                rule = this._fixTransferTypeRule;
                // The returned value is cast to FixTransferTypeOperation and given the saved
                // transfer type, so it carries the type the matched rule wanted.
                result = this._fixTransferTypeRule.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
                ((FixTransferTypeOperation)result).TransferType = transferType;
            }

            // Only reached with null when every earlier source gave no operation; this guarantees
            // a non-null rule and operation for the log and return below.
            if (result == null)
            {
                // DoNothingRule is asked for its operation like any other rule, so it sees the
                // same node and record arguments.
                rule = this._doNothingRule;
                result = rule.GetOperation(cloudNode, lastSyncNode, filesSyncRecord);
            }

            // Serilog's :l format writes the event's string value without quotes; rule is never
            // null here because every non-null result was produced through it.
            this._logger.Debug("{rule} => {op} {syncEvent:l}", rule.GetType().Name, result, syncEvent);
            
            // The caller receives the operation, which, when it is a DoNothingOperation or
            // SetStatusToSyncedOperation, IsResolved treats as settled.
            return result;
        }

        /// <summary>
        /// The is resolved.
        /// </summary>
        /// <param name="operation">
        /// The operation.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool IsResolved([NotNull] Operation operation)
        {
            // A null operation is rejected rather than reported as unresolved.
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            // Only these two operation kinds, or types derived from them, count as resolved; every
            // other operation, including a FixTransferTypeOperation, means work remains.
            return operation is DoNothingOperation || operation is SetStatusToSyncedOperation;
        }

        /// <summary>
        /// Returns the first conflict rule whose CanHandleConflict is true for this pairing, or
        /// null when none applies.
        /// </summary>
        private async Task<IRule> ResolveOperationConflict(
            IReadOnlyList<IRuleConflictRule> conflictRules,
            ILocalRule localRule,
            ICloudRule cloudRule,
            [CanBeNull] CloudDrive.Model.Node cloudNode,
            [CanBeNull] CloudDrive.Model.Node lastSyncNode,
            [CanBeNull] Model.FilesSyncRecord filesSyncRecord,
            CancellationToken cancellationToken)
        {
            // Rules are asked in list order, so an earlier rule shadows later ones that would also
            // accept the same pairing.
            foreach (var rule in conflictRules)
            {
                // Unlike GetMatchingRule, exceptions from CanHandleConflict are not caught here
                // and propagate to GetOperation's caller.
                var result = await rule.CanHandleConflict(localRule, cloudRule, cloudNode, lastSyncNode, filesSyncRecord, cancellationToken).ConfigureAwait(false);
                if (result)
                {
                    // Stops at the first claim; later conflict rules are not evaluated.
                    return rule;
                }
            }

            // Null tells GetOperation to fall back to the local and then the cloud rule.
            return null;
        }

        /// <summary>
        /// Generic over IOperationRule so one scan serves both the local and the cloud rule lists.
        /// </summary>
        private async Task<T> GetMatchingRule<T>(
            IReadOnlyList<T> changeRules, 
            [CanBeNull] Node cloudNode, 
            [CanBeNull] Node lastSyncNode, 
            [CanBeNull] FilesSyncRecord filesSyncRecord, 
            SyncEvent syncEvent, 
            CancellationToken cancellationToken)
            where T : IOperationRule
        {
            // Each candidate is awaited in turn, never in parallel, so rule order is both priority
            // and evaluation order.
            foreach (var rule in changeRules)
            {
                // The try wraps each rule separately, so one failing rule cannot stop the scan of
                // the rest.
                try
                {
                    // The sync event is passed through here, while conflict rules only see the
                    // matched rules, nodes and record.
                    var result = await rule.IsMatch(cloudNode, lastSyncNode, filesSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
                    // A false result simply moves on to the next rule.
                    if (result)
                    {
                        // The first matching rule is returned; rules after it are never asked.
                        return rule;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one raised through the cancellation token, is
                    // written to the crash log with the rule's type name, and the rule is treated
                    // as not matching.
                    App.WriteCrashLog(HealthMetrics.Crash.Operation, e, "Exception when processing: " + rule.GetType().Name);
                }
            }

            // For the interface types used here default(T) is null, which GetOperation reads as
            // "no rule matched on this side".
            return default(T);
        }
    }
}
