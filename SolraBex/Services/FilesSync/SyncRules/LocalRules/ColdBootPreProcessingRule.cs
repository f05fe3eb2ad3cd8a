using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// A rule that triggers if a file was designated as <see cref="CloudStatus.ColdBoot"/>,
    /// and does not have a DisplayPath populated. In that case it will compute the local path and
    /// update the <see cref="FilesSyncRecord"/>.
    /// The <see cref="Operation"/> deletes the current file sync record if a unique constraint violation
    /// is thrown.
    /// </summary>
    public class ColdBootPreProcessingRule : ILocalRule
    {
        private readonly ISyncPathMapper _pathMapper;
        private readonly IFilesSyncDatabase _syncDb;
        private readonly ILogger _logger;

        public ColdBootPreProcessingRule(
            ISyncPathMapper pathMapper,
            IFilesSyncDatabase syncDb,
            ILogger logger)
        {
            _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
            _syncDb = syncDb ?? throw new ArgumentNullException(nameof(syncDb));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public async Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null) return false;
            // A record is left alone unless it is ColdBoot and lacks a display path; such a
            // record with a cloud node is repaired below.
            if (fileSyncRecord.CloudStatus != CloudStatus.ColdBoot
                || !string.IsNullOrEmpty(fileSyncRecord.DisplayPath)) return false;
            if (cloudNode == null) return false;

            // The mapped local path replaces the stored one, so the record is rebuilt from the
            // cloud node.
            var localPath = await _pathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);

            // The record is changed in memory and saved here inside IsMatch, so matching itself
            // has a side effect even when it returns false.
            fileSyncRecord.CloudStatus = CloudStatus.Unsynced;
            fileSyncRecord.SetPath(localPath);
            try
            {
                _syncDb.SaveFile(fileSyncRecord, null);
            }
            catch (UniqueConstraintViolationException e)
            {
                // A unique constraint violation means another record already holds this path; it
                // is logged as an attempted fix and the match hands the record to the delete
                // operation.
                App.AddHealthMetric(
                    HealthMetrics.UniqueConstraintViolation.AttemptedFix,
                    1,
                    e.Message,
                    LogEventLevel.Information);
                return true;
            }

            // A successful save needs no operation, so the rule does not match.
            return false;
        }

        /// <inheritdoc />
        public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, FilesSyncRecord fileSyncRecord)
        {
            if (fileSyncRecord == null) throw new ArgumentNullException(nameof(fileSyncRecord));

            // ForceDelete is set so the duplicate record left by the failed save is removed.
            var op = new DeleteRecordOperation(_syncDb, _logger)
            {
                ForceDelete = true,
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord
            };

            return op;
        }
    }
}
