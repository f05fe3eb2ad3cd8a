/*
 * Adds retries to the multipart upload calls by running each call of an inner
 * MultipartUploadService through the base class's Retriable helper. Every call uses the same
 * fixed-delay backoff and the same maximum retry count, both taken from app settings. Each call is
 * passed as a lambda, so a retry invokes the inner service again rather than awaiting the same
 * task. The backoff rule of the base class is extended so that stream timeouts are also backed
 * off. A Retriable result of null is turned into an InvalidOperationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Implements the same IMultipartUploadService contract as the inner service, so callers can
    /// use either one.
    /// </summary>
    public sealed class RetriableMultipartUploadService : RetriableCloudDriveServiceBase, IMultipartUploadService
    {
        /// <summary>
        /// Holds the concrete service that performs each single attempt; all retry handling stays
        /// in this wrapper.
        /// </summary>
        private readonly MultipartUploadService _multipartUploadService;
        private readonly ILogger _logger;
        /// <summary>
        /// A single strategy instance is shared by all five operations, so they all wait the same
        /// delay between attempts.
        /// </summary>
        private readonly IBackoffStrategy _fixedDelayBackoffStrategy;
        private readonly int _maxRetries;

        public RetriableMultipartUploadService(MultipartUploadService multipartUploadService, IAppSettings appSettings, ILogger logger, Amazon.Auth.Map.INetworkDetector network, IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            _multipartUploadService = multipartUploadService;
            _logger = logger;
            // The lambda reads the delay setting each time it is invoked, not once here, so the
            // strategy sees the setting's current value whenever it asks.
            _fixedDelayBackoffStrategy = new FixedDelayBackoffStrategy(() => TimeSpan.FromMilliseconds(appSettings.MultipartUploadRetryFixedDelayInMilliseconds));
            // The retry limit, unlike the delay, is read only once, when the service is
            // constructed.
            _maxRetries = appSettings.MultipartUploadMaxRetries;
        }

        /// <summary>
        ///     Calls Drive Multipart Upload API to initiate a new multipart file upload
        /// </summary>
        public Task<AmazonHttpResponse<InitiateMultipartUploadResponse>> InitiateMultipartUpload(InitiateMultipartUploadRequest request, CancellationToken cancellationToken)
        {
            // Because the method is not async, the null check on the result throws directly to the
            // caller instead of inside the returned task.
            return Retriable(() => _multipartUploadService.InitiateMultipartUpload(request, cancellationToken), _fixedDelayBackoffStrategy, _maxRetries) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.MultipartUpload.Model.InitiateMultipartUploadResponse>> Amazon.CloudDrive.Services.MultipartUpload.RetriableMultipartUploadService::InitiateMultipartUpload(Amazon.CloudDrive.Services.MultipartUpload.InitiateMultipartUploadRequest,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        ///     Calls Drive Multipart Upload API to upload an individual part.
        /// </summary>
        /// <param name="uploadRecord">the database record of the entire file</param>
        /// <param name="multipartUploadRecord">the database record of this individual part</param>
        /// <param name="cancellationToken">the cancellation token for this task</param>
        public Task<AmazonHttpResponse<UploadPartResponse>> UploadPart(UploadRecord uploadRecord, MultipartUploadRecord multipartUploadRecord, CancellationToken cancellationToken)
        {
            // These guards throw before Retriable is reached, so a missing record fails at once
            // and is never retried.
            if (uploadRecord == null) throw new ArgumentNullException("uploadRecord", "[NullGuard] uploadRecord is null.");
            if (multipartUploadRecord == null) throw new ArgumentNullException("multipartUploadRecord", "[NullGuard] multipartUploadRecord is null.");

            // Each attempt passes the same two record objects to the inner UploadPart, which
            // receives the same part offset and size every time.
            return Retriable(() => _multipartUploadService.UploadPart(uploadRecord, multipartUploadRecord, cancellationToken), _fixedDelayBackoffStrategy, _maxRetries) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.MultipartUpload.Model.UploadPartResponse>> Amazon.CloudDrive.Services.MultipartUpload.RetriableMultipartUploadService::UploadPart(Amazon.CloudDrive.Database.ManualUpload.UploadRecord,Amazon.CloudDrive.Database.ManualUpload.MultipartUploadRecord,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        ///     Call Drive Multipart Upload API to complete a multipart file upload
        /// </summary>
        /// <param name="request">the requested data, including the metadata of each individual part</param>
        public Task<AmazonHttpResponse<CompleteMultipartUploadResponse>> CompleteMultipartUpload(Model.CompleteMultipartUploadRequest request, CancellationToken cancellationToken)
        {
            // The request is captured once by the lambda, so every retry sends the same part
            // metadata.
            return Retriable(() => _multipartUploadService.CompleteMultipartUpload(request, cancellationToken), _fixedDelayBackoffStrategy, _maxRetries) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.MultipartUpload.Model.CompleteMultipartUploadResponse>> Amazon.CloudDrive.Services.MultipartUpload.RetriableMultipartUploadService::CompleteMultipartUpload(Amazon.CloudDrive.Services.MultipartUpload.Model.CompleteMultipartUploadRequest,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        ///     Call Drive Multipart Upload API to get the progress of an ongoing multipart upload
        /// </summary>
        /// <param name="nodeId">the node ID on Drive</param>
        /// <param name="uploadId">the upload ID on Drive</param>
        public Task<AmazonHttpResponse<GetMultipartUploadProgressResponse>> GetMultipartUploadProgress(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (uploadId == null) throw new ArgumentNullException("uploadId", "[NullGuard] uploadId is null.");

            // A progress query changes nothing on the server, so running it again on retry has no
            // side effect.
            return Retriable(() => _multipartUploadService.GetMultipartUploadProgress(nodeId, uploadId, cancellationToken), _fixedDelayBackoffStrategy, _maxRetries) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.MultipartUpload.Model.GetMultipartUploadProgressResponse>> Amazon.CloudDrive.Services.MultipartUpload.RetriableMultipartUploadService::GetMultipartUploadProgress(System.String,System.String,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        ///     Call Drive Multipart Upload API to abort an ongoing multipart upload
        /// </summary>
        public Task<AmazonHttpResponse<AbortMultipartUploadResponse>> AbortMultipartUpload(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (uploadId == null) throw new ArgumentNullException("uploadId", "[NullGuard] uploadId is null.");

            // The same node and upload IDs are reused on every attempt.
            return Retriable(() => _multipartUploadService.AbortMultipartUpload(nodeId, uploadId, cancellationToken), _fixedDelayBackoffStrategy, _maxRetries) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.MultipartUpload.Model.AbortMultipartUploadResponse>> Amazon.CloudDrive.Services.MultipartUpload.RetriableMultipartUploadService::AbortMultipartUpload(System.String,System.String,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        /// Decides whether a failure counts as retriable with backoff; the base class handles every
        /// case not listed here.
        /// </summary>
        public override bool ExceptionShouldBeBackedOff(Exception e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e", "[NullGuard] e is null.");
            }

            // A timeout on an observed stream is always backed off and retried, whatever the base
            // rule would decide.
            if (e is ObservableStreamTimeoutException)
            {
                return true;
            }

            return base.ExceptionShouldBeBackedOff(e);
        }
    }
}
