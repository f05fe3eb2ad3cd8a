/*
 * Uploads a local file to the cloud drive through the drive service. When asked, it first looks up
 * the state of an earlier resumable upload. Depending on that state it throws an exception that
 * tells the caller to retry, wait or give up, returns a node that is already complete, or resumes
 * the upload. Otherwise it overwrites an existing node or creates a new one; the local flags
 * resumeMd5 and doOverwrite choose between those two paths. Every upload result goes through
 * UploadResponseToNodeResponse, which turns it into a node response and, on a conflict, puts the
 * conflicting node in its place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Stateless apart from its injected dependencies, so one instance can serve many uploads.
    /// </summary>
    public sealed class LegacyUploader:ILegacyUploader
    {
        /// <summary>
        /// Performs every remote call: resume lookup, node fetch, resume, overwrite and create.
        /// </summary>
        private readonly ICloudDriveService _service;
        /// <summary>
        /// Local store where a node found complete through the resume lookup is saved.
        /// </summary>
        private readonly ICloudDriveDatabase _cloudDriveDatabase;        
        /// <summary>
        /// Supplies the time limits in seconds that cap the retry-later and completing waits.
        /// </summary>
        private readonly IAppSettings _appSettings;        
        private readonly ILogger _logger = null;

        /// <summary>
        /// Each of the four dependencies is required; a null argument throws ArgumentNullException.
        /// </summary>
        public LegacyUploader(
            ICloudDriveService cloudDriveService, 
            ICloudDriveDatabase cloudDriveDatabase, 
            IAppSettings appSettings,
            ILogger logger)
        {           
            _service = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));                        
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));            
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns a node response or throws to steer the caller. retryTimerStart is when the
        /// caller began retrying, and it caps repeated retry-later and completing waits. When
        /// tryResume is true, the caller's doOverwrite is recomputed, so its passed value only
        /// counts when no resume is tried.
        /// </summary>
        public async Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso, HashStream stream, string md5,
            string parentNodeId, bool tryResume, [CanBeNull] string localId, [CanBeNull] string nodeId,
           DateTimeOffset? retryTimerStart,
           bool allowOverwrite,
           bool doOverwrite,
           bool enforceContentVersion,
           int previousContentVersion,
           CloudDriveConflictResolution conflictResolution,
           SuppressFileUpload? suppress,
            CancellationToken cancellationToken, bool throwOnIgnored)
        {
            if (fso == null) throw new ArgumentNullException(nameof(fso));
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (md5 == null) throw new ArgumentNullException(nameof(md5));
            if (parentNodeId == null) throw new ArgumentNullException(nameof(parentNodeId));

            // The stream length serves both as the metric value and as the Size sent in the
            // metadata.
            var uploaded = stream.Length;
            
            AmazonHttpResponse<Node> nodeResponse = null;
            // resumeMd5 stays true while the resume state is unresolved; if it is still true at
            // the create step, creation is refused.
            var resumeMd5 = tryResume;
            var idValue = nodeId;
            var idType = CloudDriveIdType.NodeId;
            
            // Counted on every call, including calls with tryResume false.
            App.AddBusinessMetric(BusinessMetrics.ResumableUploadTotalRequests);
            AmazonHttpResponse<GetNodeResumeResponse> getNodeResumeResponse = null;                               
            if (tryResume)
            {
                // if tryResume go with resume first
                try
                {

                    _logger.Information("Trying to resume the upload");                                        
                    if (idValue == null)
                    {
                        // Without a node id, the lookup key is a hash of localId followed by md5,
                        // so the same local id with the same content gives the same key; a null
                        // localId concatenates as empty, leaving just the md5.
                        idValue = (localId + md5).ToHashString();
                        idType = CloudDriveIdType.LocalId;
                    }

                    getNodeResumeResponse = await _service.GetNodeResume(idValue, idType).ConfigureAwait(false);
                    // A retry-later answer for a local id must be retried by the caller; for a
                    // node id the resume state is dropped and the flow continues toward overwrite
                    // or create.
                    if (getNodeResumeResponse.IsRetryLater())
                    {
                        if (idType == CloudDriveIdType.LocalId)
                        {
                            // if retry started keep retrying and abort when specified max time passes
                            if (retryTimerStart.HasValue)
                            {

                                // For example, with a limit of 600 seconds and retries started 700
                                // seconds ago, max lies 100 seconds in the past, so the upload
                                // aborts, reporting a duration of about 700 seconds.
                                var max = retryTimerStart.Value.AddSeconds(_appSettings.ResumableMaxRetryLaterTimeInSeconeds);
                                var now = DateTimeOffset.Now;
                                if (max < now)
                                {
                                    var duration = DateTimeOffset.Now - retryTimerStart.Value;
                                    App.AddHealthMetric(HealthMetrics.ResumableUploads.AbortingRetryLater, Convert.ToInt64(duration.TotalSeconds));
                                    App.AddBusinessMetric(BusinessMetrics.ResumableUploadAbortRetryLater);
                                    throw new ResumableFileAbortedException("RETRY_LATER", duration);
                                }

                            }
                            // Without retryTimerStart, no time limit applies and retry-later is
                            // always thrown.
                            App.AddHealthMetric(HealthMetrics.ResumableUploads.RetryLater, uploaded);
                            throw new ResumableFileRetryLaterException();
                        }
                        resumeMd5 = false;
                    }

                    // This and the expired case throw ResumableFileFailedException, which the
                    // catch below may turn into an overwrite.
                    if (getNodeResumeResponse.IsFailed(md5))
                    {
                        App.AddHealthMetric(HealthMetrics.ResumableUploads.Failed, uploaded);
                        App.AddBusinessMetric(BusinessMetrics.ResumableUploadFailed);
                        throw new ResumableFileFailedException("Failed to resume after polling with a " +
                                                               getNodeResumeResponse?.Data?.UploadState + " state.");
                    }

                    if (getNodeResumeResponse.IsResumeExpired())
                    {
                        // we cannot resume, so upload a new one
                        App.AddHealthMetric(HealthMetrics.ResumableUploads.Expired, uploaded);
                        App.AddBusinessMetric(BusinessMetrics.ResumableUploadExpired);
                        throw new ResumableFileFailedException("Failed to resume with a " +
                                                               getNodeResumeResponse?.Data?.UploadState + " state.");
                    }


                    // Completing means the caller should poll again, up to
                    // ResumableMaxCompletingTimeInSeconds from retryTimerStart.
                    if (getNodeResumeResponse.IsCompleting(md5))
                    {
                        // if retry started keep retrying and abort when specified max time passes
                        if (retryTimerStart.HasValue)
                        {
                            var max = retryTimerStart.Value.AddSeconds(_appSettings.ResumableMaxCompletingTimeInSeconds);
                            var now = DateTimeOffset.Now;
                            if (max < now)
                            {
                                var duration = DateTimeOffset.Now - retryTimerStart.Value;
                                App.AddHealthMetric(HealthMetrics.ResumableUploads.AbortingCompleting,
                                    Convert.ToInt64(duration.TotalSeconds));
                                App.AddBusinessMetric(BusinessMetrics.ResumableUploadAbortCompleting);
                                throw new ResumableFileAbortedException("READY_FOR_COMPLETION", duration);
                            }
                        }

                        App.AddHealthMetric(HealthMetrics.ResumableUploads.Completing, uploaded);
                        throw new ResumableFileCompletingException();
                    }

                    // The content already exists remotely, so nothing is uploaded; the existing
                    // node is fetched by the node id from the resume response.
                    if (getNodeResumeResponse.IsCompleted(md5))
                    {
                        // file is already uploaded
                        AmazonHttpResponse<Node> getNodeResponse =
                             await _service.GetNode(getNodeResumeResponse.Data.NodeId).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);

                        Node node = getNodeResponse?.Data;
                        var msg =
                            "File was previously uploaded, and is being reported with a " +
                            getNodeResumeResponse.Data?.UploadState +
                            " state from resume. MD5 matched. Skip creating.";
                        _logger.Information(msg);
                        App.AddHealthMetric(HealthMetrics.ResumableUploads.Completed, uploaded);

                        // Only a fetched node is saved; a null node is skipped.
                        if (node != null) _cloudDriveDatabase.SaveNode(node);

                        // throwOnIgnored lets the caller get the skip as an exception that carries
                        // the node instead of a normal return.
                        if (throwOnIgnored) throw new FileIgnoredException(msg, node);
                        return getNodeResponse;
                    }

                    // Clearing resumeMd5 here means an ignorable state won't block the create step
                    // later.
                    if (getNodeResumeResponse.ShouldIgnoreResumeState(md5, idType))
                    {
                        resumeMd5 = false;
                    }


                    // Continues the partial upload from the resume response and returns at once,
                    // so neither overwrite nor create runs.
                    if (getNodeResumeResponse.IsResumable(md5))
                    {
                        resumeMd5 = false;
                        App.AddHealthMetric(HealthMetrics.Uploads.Resumed, uploaded);                        
                        App.AddBusinessMetric(BusinessMetrics.ResumableUploadResumed);
                        var uploadResponse = await _service.ResumeFile<LegacyUploadResponseNode>(
                                (GetNodeResumeResponse) getNodeResumeResponse, stream, md5,
                                cancellationToken)
                            .ConfigureAwait(false);
                        nodeResponse = await UploadResponseToNodeResponse(uploadResponse).ConfigureAwait(false);
                        return nodeResponse;
                    }

                    // if the resume state is unknown, whether because it's unspecified or something else unexpected
                    // then treat it as if we should try to overwrite it, and treat it as an error if we get an overwrite exception back
                    // this is because we've observed resumable failures where the upload isn't retryable with overwrite, but doesn't return a failed state
                    resumeMd5 = resumeMd5 && getNodeResumeResponse.IsInUnknownResumableState();
                    // Overwrite only when allowed, when the resume state is known and when the
                    // target is a real node id; for example, a lookup by local id with
                    // allowOverwrite true still gives false, so the file is created instead.
                    doOverwrite = allowOverwrite && !resumeMd5 && idType == CloudDriveIdType.NodeId;
                }
                catch (ResumableFileFailedException)
                {
                    // A failed or expired state falls back to overwrite under the same node-id
                    // rule; otherwise the exception reaches the caller.
                    doOverwrite = allowOverwrite && idType == CloudDriveIdType.NodeId;
                    if (!doOverwrite)
                    {
                        throw;
                    }
                    // Clearing the flag keeps the create step from refusing if the overwrite
                    // yields no response.
                    resumeMd5 = false;
                }
            }


            // md5 is replaced by a hash computed from the stream, or null when ComputeHash returns
            // false; the incoming md5 was used only for resume matching.
            md5 = stream.ComputeHash(cancellationToken) ? stream.Md5Hash.ToHexString() : null;

            // Metadata for both overwrite and create: one parent, the size from the stream length,
            // and the conflict resolution in its service form.
            var metaData = new CloudDriveFileMetadata
            {
                ClientProperties = new ClientProperties
                {
                    DateCreated =  fso.CreatedDate,
                    DateUpdated = fso.ModifiedDate
                },
                Name = fso.Name,
                Md5 = md5,
                Parents = new List<string> { parentNodeId },
                Size = uploaded,
                ConflictResolution = conflictResolution.GetServiceValue()
            };

                        
            // With tryResume false, this is the caller's value and idValue is the given nodeId.
            if (doOverwrite)
            {
                _logger.Information("Trying to overwrite the node");
                App.AddBusinessMetric(BusinessMetrics.ResumableUploadOverwritten);
                App.AddHealthMetric(HealthMetrics.ResumableUploads.BackupUploadOverwrite);
                var uploadResponse = await _service
                        .OverwriteFile<LegacyUploadResponseNode>(metaData, idValue, stream, md5,
                            enforceContentVersion, previousContentVersion, cancellationToken)
                        .ConfigureAwait(false);
                nodeResponse = await UploadResponseToNodeResponse(uploadResponse).ConfigureAwait(false);


                // A 412 answer under content-version enforcement means the remote version differs
                // from previousContentVersion; dropping the response sends the flow to the create
                // path.
                if (enforceContentVersion)
                {
                    // if the content version doesn't match then drop the response and create the node instead
                    if (nodeResponse?.StatusCode == HttpStatusCode.PreconditionFailed)
                    {
                        nodeResponse = null;                        
                    }
                }
            }


            // Reached with null when no overwrite was tried or a 412 overwrite was dropped.
            if (nodeResponse == null)
            {
                _logger.Information("Trying to create the node");
                App.AddBusinessMetric(BusinessMetrics.ResumableUploadCreated);
                // An unresolved resume state refuses creation and wraps the lookup's exception.
                if (resumeMd5)
                    throw new ResumableFileFailedForUnknownReasonException(getNodeResumeResponse.ToException());
                // The local-id hash used for the resume lookup is passed only when the lookup used
                // a local id; with a node id, null is passed.
                var uploadResponse = await _service.CreateFile<LegacyUploadResponseNode>(metaData, stream, 
                        idType == CloudDriveIdType.LocalId ? idValue : null, 
                        suppress,
                        cancellationToken)
                    .ConfigureAwait(false);
                nodeResponse = await UploadResponseToNodeResponse(uploadResponse).ConfigureAwait(false);
            }

            return nodeResponse;
        }
        
        /// <summary>
        /// Copies the request and error details into a node response and uses the upload's data as
        /// the node. On 409 the data is replaced by the node named in ConflictNodeId, and the 409
        /// status is kept.
        /// </summary>
        private async Task<AmazonHttpResponse<Node>> UploadResponseToNodeResponse(AmazonHttpResponse<LegacyUploadResponseNode> uploadResponse)
        {
            var nodeResponse = new AmazonHttpResponse<Node>{
                RequestUrl = uploadResponse.RequestUrl,
                RequestMethod = uploadResponse.RequestMethod,
                StatusCode = uploadResponse.StatusCode,
                ETag = uploadResponse.ETag,
                AmazonRequestId = uploadResponse.AmazonRequestId,
                Error = uploadResponse.Error,
                ErrorType = uploadResponse.ErrorType,
                ErrorDetails = uploadResponse.ErrorDetails
            };
            nodeResponse.Data = uploadResponse.Data;

            if (uploadResponse.StatusCode == HttpStatusCode.Conflict)
            {
                var conflictId = uploadResponse.Data.ConflictNodeId;
                var conflictResponse =  await _service.GetNode(conflictId).ConfigureAwait(false);                
                // The conflict fetch's own status isn't checked; only its data is taken.
                nodeResponse.Data =  conflictResponse.Data; 
            }

            // Missing creator values default to a fixed client name, both for uploaded and for
            // conflicting nodes.
            if (nodeResponse.Data != null && nodeResponse.Data.CreatedBy == null) nodeResponse.Data.CreatedBy = "CloudDriveDesktop";
            return nodeResponse;
        }
        
    }
}
