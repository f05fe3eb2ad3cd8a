/*
 * Polls for multipart uploads that are waiting for the service to finish them, and records each
 * one's final outcome. RunLoop wakes on a poll timeout, on cancellation, or on a sampled
 * MultipartUploadCompleting status event. It then purges obsolete parts and passes up to ten
 * completing records, one at a time, to ProcessCompletingRecord. That method asks the progress
 * service for the upload's status and maps it to a transfer status and error; for a final status
 * it deletes the stored parts, clears the upload id and writes the outcome with the node. Uploads
 * still completing get a backoff retry time instead, and two concurrent maps keyed by upload id
 * hold retry counts and first-check times until the outcome is written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Serilog;
using Serilog.Events;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// A worker driven by the base run-loop infrastructure; RunLoop is its entry point and Dispose
    /// releases the event subscription and the wait handle.
    /// </summary>
    [UsedImplicitly]
    public class CheckProgressWorker : RunLoopWorker, IDisposable
    {
        /// <summary>
        /// Caps the records fetched per wakeup; any beyond it wait for a later iteration.
        /// </summary>
        public const int IterationRecordLimit = 10;

        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly ICheckProgressService _checkProgressService;
        private readonly IClock _clock;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly ISchedulers _schedulers;
        private readonly IMultipartDatabase _multipartDatabase;
        private readonly INodeService _nodeService;
        /// <summary>
        /// Holds the transfer-event subscription made in WireEvents so Dispose can end it.
        /// </summary>
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// An auto-reset event releases one wait and then resets, so several signals that arrive
        /// between waits cause only one early iteration.
        /// </summary>
        private readonly AutoResetEvent _pollingEvent;
        /// <summary>
        /// The four backoff settings are passed as delegates that read appSettings when invoked,
        /// not as values copied at construction.
        /// </summary>
        private readonly ExponentialBackoffStrategy _backoffStrategy;

        /// <summary>
        /// Number of backoffs already scheduled for each still-completing upload id; it selects the
        /// next delay and is removed once the outcome is written.
        /// </summary>
        private ConcurrentDictionary<string, int> _retriesCountMap;
        /// <summary>
        /// When each upload id was first checked, used to measure completion time for the success
        /// metrics.
        /// </summary>
        private ConcurrentDictionary<string, DateTimeOffset> _checkStartTimeMap;

        public CheckProgressWorker(
            IAppSettings appSettings,
            TickTockTimer timer,
            ILogger logger,
            IManualUploadDatabase manualUploadDatabase,
            ICheckProgressService checkProgressService,
            IClock clock,
            ICloudDriveDatabase cloudDriveDatabase,
            ISchedulers schedulers,
            IMultipartDatabase multipartDatabase,
            INodeService nodeService,
            IObservable<ITransferEvent> transferEventService)
            : base(appSettings, timer, logger)
        {
            _manualUploadDatabase = manualUploadDatabase;
            _checkProgressService = checkProgressService;
            _clock = clock;
            _cloudDriveDatabase = cloudDriveDatabase;
            _schedulers = schedulers;
            _multipartDatabase = multipartDatabase;
            _nodeService = nodeService;
            _scope = new CompositeDisposable();
            _pollingEvent = new AutoResetEvent(false);
            _backoffStrategy = new ExponentialBackoffStrategy(
                () => appSettings.CheckProgressMinRetriesBeforeBackoff,
                () => appSettings.CheckProgressBackoffFactor,
                () => TimeSpan.FromMilliseconds(appSettings.CheckProgressMinBackOffMilliseconds),
                () => TimeSpan.FromMilliseconds(appSettings.CheckProgressMaxBackOffMilliseconds));
            _retriesCountMap = new ConcurrentDictionary<string, int>();
            _checkStartTimeMap = new ConcurrentDictionary<string, DateTimeOffset>();
            // The subscription is made here, after every field it uses has been assigned.
            WireEvents(transferEventService);
        }

        private void WireEvents(IObservable<ITransferEvent> transferEventService)
        {
            // Sample forwards at most one completing event per two-second window, so a burst of
            // such events sets the poll event once rather than once per event.
            transferEventService
                .OfType<UploadStatusEvent>()
                .Where(e => e.Status == TransferStatus.MultipartUploadCompleting)
                .Sample(TimeSpan.FromSeconds(2), _schedulers.TimeBasedScheduler)
                .Subscribe(e => _pollingEvent.Set())
                .WithScope(_scope);
        }

        #region Worker Implementation

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CheckProgress;
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric =>
            HealthMetrics.WorkerRestartedTooManyTimes.CheckProgress;

        public override Action<Exception> UnhandledException { get; set; }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Setting the event on cancellation wakes the wait at once instead of after a full
            // poll interval; the registration is disposed when the loop exits.
            using (cancellationToken.Register(() => _pollingEvent.Set()))
            {
                while (true)
                {
                    // Returns on either a signal or the timeout, and both paths continue the same
                    // way.
                    _pollingEvent.WaitOne(TimeSpan.FromSeconds(AppSettings.CheckProgressPollTimeInSeconds));

                    // Checked after the wait so a cancellation that caused the wakeup ends the
                    // loop before any database work.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    _multipartDatabase.DeleteObsoleteParts();

                    var records = _manualUploadDatabase.GetCompletingMultipartUploads(IterationRecordLimit);
                    foreach (var completingRecord in records)
                    {
                        // Records are awaited in order, so only one upload is checked against the
                        // service at a time.
                        await ProcessCompletingRecord(completingRecord, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            _scope?.Dispose();
            _pollingEvent?.Dispose();
        }

        #endregion

        /// <summary>
        /// Returns true when a final status was written, or when the upload is still completing and
        /// its next retry was saved. Returns false when the record lacks both ids or only the
        /// upload id, when the status can't be parsed, or when the node can't be found.
        /// </summary>
        public virtual async Task<bool> ProcessCompletingRecord(UploadRecord completingRecord,
            CancellationToken cancellationToken)
        {
            Guard.NotNull(nameof(completingRecord), completingRecord);

            Node node = null;
            var uploadId = completingRecord.UploadId;

            if(completingRecord.NodeId == null && uploadId == null)
            {
                // Can only occur through database corruption
                _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now,
                    TransferError.MultipartUploadFailed, RetryReason.None, null);
                return false;

            }           
            // Without an upload id the service can't be asked, so the record is marked failed once
            // its node resolves. If GetNode throws NodeNotFoundException it has already written a
            // NodeNotFound status, the finally block sees node as null and skips the second write,
            // and false is returned.
            if(uploadId == null)
            {
                Logger.Error($"MultipartUpload uploadId lost for file {completingRecord.Path} when completing");
                try
                {
                    node = await GetNode(completingRecord).ConfigureAwait(false);
                }
                catch (NodeNotFoundException)
                {
                    return false;
                }
                finally
                {
                    if (node != null)
                    {
                        _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now,
                            TransferError.MultipartUploadFailed, RetryReason.None, node);
                    }
                }

                return false;
            }
            
            // Only the first check stores a time, so later polls of an upload still completing
            // keep the original start and the measured time covers all polls.
            if (!_checkStartTimeMap.ContainsKey(uploadId))
            {
                _checkStartTimeMap[uploadId] = _clock.Now;
            }

            var transferError = TransferError.None;

            MultipartUploadStatus uploadStatus;
            string failureReason;
            try
            {
                var progressOrNull = await GetUploadStatus(completingRecord, cancellationToken).ConfigureAwait(false);
                // Null means the status string did not parse; GetUploadStatus has already marked
                // the record errored.
                if (!progressOrNull.HasValue)
                {
                    return false;
                }

                (uploadStatus, failureReason) = progressOrNull.Value;
            }
            catch (AmazonHttpResponseException e) when ((int)e.StatusCode == 404)
            {
                // A 404 is treated as a failed upload with reason MultipartUploadNotFound, which
                // then goes through the Failed branch's error parsing.
                Logger.Information($"Multipart upload for upload {uploadId} no longer existed when completing");
                uploadStatus = MultipartUploadStatus.Failed;
                failureReason = "MultipartUploadNotFound";
            }

            TransferStatus transferStatus;
            switch (uploadStatus)
            {
                // The record is waiting for completion, so a service answer that parts are still
                // in progress contradicts that state and is recorded as a precondition failure.
                case MultipartUploadStatus.InProgress:
                    Logger.Warning($"Upload was waiting for completion but the service returned InProgress");
                    transferStatus = TransferStatus.Errored;
                    transferError = TransferError.PreconditionFailed;
                    break;
                case MultipartUploadStatus.Completing:
                    // Only a retry time is saved; parts, upload id and both map entries are kept
                    // so the next poll continues the retry count and the timing.
                    SaveBackoffTime(completingRecord);
                    return true;
                case MultipartUploadStatus.Succeeded:
                    transferStatus = TransferStatus.Completed;
                    await SaveNodeForSuccessfulUpload(completingRecord.NodeId).ConfigureAwait(false);
                    break;
                case MultipartUploadStatus.Failed:
                    transferStatus = TransferStatus.Errored;
                    // TryParseErrorType sets transferError from the reason code; a null reason or
                    // an unrecognised code falls back to MultipartUploadUnknown.
                    if (failureReason == null || !ExceptionExtensions.TryParseErrorType(failureReason, out transferError))
                    {
                        Logger.Warning($"Unknown completion error {failureReason}");
                        transferError = TransferError.MultipartUploadUnknown;
                    }
                    break;
                case MultipartUploadStatus.Aborted:
                    transferStatus = TransferStatus.Errored;
                    transferError = TransferError.MultipartUploadAlreadyAborted;
                    break;
                case MultipartUploadStatus.Expired:
                    transferStatus = TransferStatus.Errored;
                    transferError = TransferError.MultipartUploadExpired;
                    App.AddHealthMetric(HealthMetrics.MultipartUploads.Expired);
                    break;
                default:
                    throw new Exception("Unreachable code prevented by parsing code above");
            }

            // Stays 0 if no start time was stored. A start stored 2.5 seconds earlier gives 2500;
            // the cast to int truncates fractions of a millisecond.
            int timeInMilliseconds = 0;
            if (_checkStartTimeMap.TryGetValue(uploadId, out var checkStartTime))
            {
                var checkTimeSpan = _clock.Now - checkStartTime;
                timeInMilliseconds = (int)checkTimeSpan.TotalMilliseconds;
            }

            // Must run before the next line, because DeleteParts reads the record's UploadId.
            DeleteParts(completingRecord);

            // Cleared on the record object before it is handed to the status update.
            completingRecord.UploadId = null;

            try
            {
                // If the node is missing, GetNode has already written a NodeNotFound status, so
                // false is returned while the finally block still clears both maps and publishes
                // metrics.
                node = await GetNode(completingRecord).ConfigureAwait(false);
            }
            catch (NodeNotFoundException)
            {
                return false;
            }
            finally
            {
                if (node != null)
                {
                    _manualUploadDatabase.UpdateStatus(completingRecord, transferStatus, _clock.Now,
                        transferError, RetryReason.None, node);
                }

                // The local uploadId copy is used here because the record's UploadId is already
                // null.
                _checkStartTimeMap.TryRemove(uploadId, out var _);
                _retriesCountMap.TryRemove(uploadId, out var _);

                PublishMetrics(uploadStatus, completingRecord, timeInMilliseconds);
            }

            return true;
        }

        /// <summary>
        /// Any outcome other than Succeeded, including the 404 case, counts one failure and
        /// returns. A success publishes a health metric map of count, bytes, time and bytes keyed
        /// by content type, pivoted by size band, then medium or large business metrics and a
        /// completed count.
        /// </summary>
        private void PublishMetrics(MultipartUploadStatus uploadStatus, UploadRecord completingRecord,
            int timeInMilliseconds)
        {
            var contentType = completingRecord.GetContentType();

            if (uploadStatus != MultipartUploadStatus.Succeeded)
            {
                App.AddHealthMetric(HealthMetrics.MultipartUploads.CompletingFailed, 1,
                    $"{PathEx.ObfuscatePath(completingRecord.Path)}");
                App.AddBusinessMetric(BusinessMetrics.MultipartUploadsFailed, 1, eventTag: contentType);
                return;
            }

            var multipartMetrics = new Dictionary<string, long>
            {
                ["Count"] = 1,
                ["Success"] = 1,
                ["Bytes"] = completingRecord.Size,
                ["TimeInMilliseconds"] = timeInMilliseconds,
                [completingRecord.GetContentType()] = completingRecord.Size
            };
            var pivot = completingRecord.GetPivotNameByFileSize(Constants.MinBytesForMediumSizeFile, Constants.MaxBytesForMediumSizeFile);
            App.AddHealthMetric(completingRecord.GetTransferHealthMetricName(), multipartMetrics,
                $"{PathEx.ObfuscatePath(completingRecord.Path)}", LogEventLevel.Information, new Enum[] { pivot });
            var multipartUploadType = completingRecord.GetTransferHealthMetricName();
            // Sizes up to MaxBytesForMediumSizeFile use the medium metrics; anything larger uses
            // the large ones.
            var multipartBusinessMetrics = completingRecord.Size <= Constants.MaxBytesForMediumSizeFile
                ? BusinessMetrics.MultipartUploadsSuccesfulCount
                : BusinessMetrics.MultipartUploads5GBSuccesfulCount;
            var multipartBusinessMetricsTime = completingRecord.Size <= Constants.MaxBytesForMediumSizeFile
                ? BusinessMetrics.MultipartUploadsMediumCompletedTime
                : BusinessMetrics.MultipartUploadsLargeCompletedTime;
            App.AddHealthMetric(HealthMetrics.MultipartUploads.Completed, 1, PathEx.ObfuscatePath(completingRecord.Path));
            App.AddBusinessMetric(multipartBusinessMetrics, 1, eventTag: contentType, pageName: multipartUploadType);
            App.AddBusinessMetric(multipartBusinessMetricsTime, timeInMilliseconds,
                eventTag: contentType, pageName: multipartUploadType);
            App.AddBusinessMetric(BusinessMetrics.MultipartUploadsCompleted, 1, eventTag: contentType);
        }

        /// <summary>
        /// Reads the node from the database, or from the network if absent. On
        /// NodeNotFoundException it marks the record errored with RetryReason.Error before
        /// rethrowing, so callers only need to stop.
        /// </summary>
        private async Task<Node> GetNode(UploadRecord completingRecord)
        {
            try
            {
                var listResponse = await _nodeService.GetNode(completingRecord.NodeId, NodeSource.NetworkIfNotInDatabase)
                    .ConfigureAwait(false);
                return listResponse;
            }
            catch (NodeNotFoundException e)
            {
                Logger.Warning(e, "Node {nodeId} was missing from DB and service when completing multipart upload",
                    completingRecord.NodeId);
                _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now,
                    TransferError.NodeNotFound, RetryReason.Error, null);
                throw;
            }
        }

        /// <summary>
        /// Wraps the service call and parses its status string; an unknown status marks the record
        /// errored as Unknown, raises a fatal health metric and returns null.
        /// </summary>
        private async Task<(MultipartUploadStatus, string)?> GetUploadStatus(UploadRecord completingRecord,
            CancellationToken cancellationToken)
        {
            var nodeId = completingRecord.NodeId;
            var uploadId = completingRecord.UploadId;

            GetMultipartUploadProgressResponse progress;
            MultipartUploadStatus uploadStatus;

            progress = await GetUploadStatus(nodeId, uploadId, cancellationToken).ConfigureAwait(false);
            if (MultipartUploadStatusParser.TryParse(progress.Status, out uploadStatus))
            {
                var failureReason = progress.UploadErrorDetails?.ErrorCode;
                return (uploadStatus, failureReason);
            }

            _manualUploadDatabase.UpdateStatus(completingRecord, TransferStatus.Errored, _clock.Now,
                TransferError.Unknown, RetryReason.None, null);
            App.AddHealthMetric(HealthMetrics.Fatal.UnknownCompletingStatusReceived, 1, null, LogEventLevel.Warning);
            return null;
        }

        /// <summary>
        /// The post-increment passes the old count to GetBackOff and stores the new one. The first
        /// time an upload is seen completing, GetBackOff(0) sets NextRetry and 1 is stored; the
        /// next time uses GetBackOff(1).
        /// </summary>
        private void SaveBackoffTime(UploadRecord completingRecord)
        {
            if (!_retriesCountMap.TryGetValue(completingRecord.UploadId, out var retriesCount))
            {
                retriesCount = 0;
            }
            // The record is saved with its new NextRetry before the map is updated.
            var backoff = _backoffStrategy.GetBackOff(retriesCount++);
            completingRecord.NextRetry = _clock.Now.Add(backoff);
            _manualUploadDatabase.SaveUploadRecord(completingRecord);
            _retriesCountMap[completingRecord.UploadId] = retriesCount;
        }

        /// <summary>
        /// Fetching from the network puts the node for a finished upload in the database; a failure
        /// is only logged so the Completed status is still written.
        /// </summary>
        private async Task SaveNodeForSuccessfulUpload(string nodeId)
        {
            // Make sure the database has the node of a successful upload. We do not need it return it, so ignore the response.
            try
            {
                await _nodeService.GetNode(nodeId, NodeSource.Network).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Failed to fetch node from the node service.");
            }
        }

        private async Task<GetMultipartUploadProgressResponse> GetUploadStatus(string nodeId, string uploadId,
            CancellationToken cancellationToken)
        {
            var progress = await _checkProgressService.GetUploadStatus(nodeId, uploadId, cancellationToken)
                .ConfigureAwait(false);
            return progress;
        }

        /// <summary>
        /// The returned count is not used by ProcessCompletingRecord.
        /// </summary>
        private int? DeleteParts(UploadRecord uploadRecord)
        {
            return _multipartDatabase.DeleteAllParts(uploadRecord.NodeId, uploadRecord.UploadId);
        }
    }
}
