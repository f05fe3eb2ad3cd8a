using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public class MultipartUploadService : BaseService, IMultipartUploadService
    {
        private const string InitiateMultipartUploadEndpoint = "/v2/upload/multipart-upload";
        private const string UploadPartEndpoint = "/v2/upload/multipart-upload/{0}/parts/{1}";
        private const string CompleteMultipartUploadEndpoint = "/v2/upload/multipart-upload/{0}/complete";
        private const string GetMultipartUploadProgressEndpoint = "/v2/upload/multipart-upload/{0}";
        private const string AbortMultipartUploadEndpoint = "/v2/upload/multipart-upload/{0}";

        private readonly IEndpointsProvider _endpointsProvider;
        private readonly IPartCoordinator _partCoordinator;
        private readonly IAppSettings _appSettings;
        private readonly Mutable<ICustomerSettings> _customerSettingsMutable;
        private readonly Func<long> _getMaxUploadBytesPerSecond;
        private readonly Func<int> _getMaxSleepTimeInMilliseconds;

        private ICustomerSettings _customerSettings;

        /// <summary>
        ///     This should be the way to resolve it. Most of the time we don't have when 
        ///     constructing this object.
        /// </summary>
        ICustomerSettings CustomerSettings
        {
            get
            {
                // Customer settings are resolved lazily, on first use rather than in the
                // constructor. A null result is not stored permanently, so the next access tries
                // again.
                if (_customerSettings == null)
                    _customerSettings = _customerSettingsMutable.TryInvoke(); // it should NOT be null.

                return _customerSettings;
            }
        }

        public MultipartUploadService(IHttpClient httpClient, IEndpointsProvider endpointsProvider,
            IPartCoordinator partCoordinator, IAppSettings appSettings, Mutable<ICustomerSettings> customerSettings)
            : base(httpClient)
        {
            if (httpClient == null)
                throw new ArgumentNullException(nameof(httpClient));

            if (endpointsProvider == null)
                throw new ArgumentNullException(nameof(endpointsProvider));

            if (partCoordinator == null)
                throw new ArgumentNullException(nameof(partCoordinator));

            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings));

            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings));


            _endpointsProvider = endpointsProvider;
            _partCoordinator = partCoordinator;
            _appSettings = appSettings;
            _customerSettingsMutable = customerSettings;

            // The upload rate limit is the larger of the customer setting and the app setting, in
            // kilobytes, converted to bytes. For example, customer 512 and app 256 give 512 * 1024
            // = 524288 bytes per second. The result is cached for 10 seconds, so a settings change
            // takes up to 10 seconds to affect throttling.
            _getMaxUploadBytesPerSecond = CacheHelper.CacheValue(
                () => Math.Max(CustomerSettings.UploadTransferKiloBytesPerSecond, 
                    _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond) * 1024L,
                              TimeSpan.FromSeconds(10));

            // This converts the maximum throttling pause from seconds to milliseconds, for example
            // 5 seconds gives 5000. It is also cached for 10 seconds. Here the arithmetic stays in
            // int.
            _getMaxSleepTimeInMilliseconds = CacheHelper.CacheValue(
                () => _appSettings.NetworkThrottlingMaxSleepTimeInSeconds * 1000,
                              TimeSpan.FromSeconds(10));
        }

        /// <summary>
        ///     Initiates a multi-part upload request; a 2 step process: request the metadata(create the node)
        ///     and upload the data(parts). 
        /// </summary>
        /// <param name="initiateMultipartUploadRequest">
        ///     The parameters for the request.
        /// </param>
        /// <param name="cancellationToken">
        ///     The token to cancel the call.
        /// </param>
        /// <returns>
        ///     Returns an <see cref="InitiateMultipartUploadResponse"/> <see cref="Task"/> which can
        ///     be awaited. The result type is <see cref="AmazonHttpResponse"/>.
        /// </returns>
        /// <exception cref="AmazonHttpUnauthorizedException">
        ///     Exception thrown in case of 401.
        /// </exception>
        /// <exception cref="AmazonHttpTransientException">
        ///     A transient exception can be thrown for different reasons like: communication problem generating an 
        ///     <see cref="HttpRequestException"/> or a transient errors like those with status 500 -
        ///         <see cref="HttpStatusCode.InternalServerError"/>, 503 - <see cref="HttpStatusCode.ServiceUnavailable"/>
        ///         or 429 - <see cref="HttpStatusCode.TooManyRequests"/>
        /// </exception>
        /// <exception cref="AmazonHttpException">
        ///     Exception thrown in case of an invalid request.
        /// </exception>
        /// <exception cref="AmazonHttpAuthenticationException">
        ///     Exception thrown in case of 403. This can be thrown when lacking permissions.
        /// </exception>
        /// <exception cref="HttpRequestException">
        ///     Exception thrown in case of communication error. 
        /// </exception>  
        /// <exception cref="JsonReaderException">
        ///     Exception thrown in case the response couln't be cast to the valid type.
        /// </exception>
        public virtual async Task<AmazonHttpResponse<InitiateMultipartUploadResponse>> InitiateMultipartUpload(
            InitiateMultipartUploadRequest initiateMultipartUploadRequest, CancellationToken cancellationToken)
        {
            // Cancellation is checked before the endpoint lookup, so a cancelled call makes no
            // network request.
            cancellationToken.ThrowIfCancellationRequested();
            var request = await InitiateMultipartUploadRequestToHttpRequestMessage(initiateMultipartUploadRequest)
                .ConfigureAwait(false);
            // The response message is disposed once its body has been read into the typed
            // response, so nothing returned still depends on the HTTP content.
            using (var responseMessage = await Client.SendAsync(request, cancellationToken)
                .ConfigureAwait(false))
            {
                var response = await responseMessage.TryReadAsAmazonResponseAsync<InitiateMultipartUploadResponse>()
                    .ConfigureAwait(false);
                return response;
            }
        }

        public virtual async Task<AmazonHttpResponse<UploadPartResponse>> UploadPart(UploadRecord uploadRecord, MultipartUploadRecord multipartUploadRecord, CancellationToken cancellationToken)
        {
            if (uploadRecord == null)
                throw new ArgumentNullException(nameof(uploadRecord));

            if (multipartUploadRecord == null)
                throw new ArgumentNullException(nameof(multipartUploadRecord));

            cancellationToken.ThrowIfCancellationRequested();

            using (var sourceStream = _partCoordinator.ContentStreamForPart(uploadRecord, multipartUploadRecord))
            using (var hashStream = new HashStream(sourceStream, true, false))
            {
                // The MD5 is computed at most once per part: a value already on the record is
                // reused on retries, so the hash pass over the part stream is skipped. If hashing
                // does not complete, md5 stays null and the part is sent without a checksum
                // header.
                var md5 = multipartUploadRecord.Md5 ??
                          (hashStream.ComputeHash(cancellationToken) ? hashStream.Md5Hash.ToHexString() : null);
                multipartUploadRecord.Md5 = md5;

                // The wrapping order matters: the throttle sits outside the timeout watcher, so
                // throttling pauses happen before reads reach the timeout watcher. Each wrapper is
                // created with its leave-open flag set to false and disposed in reverse order when
                // the using blocks unwind.
                using (var cancellableStream = new CancellableStream(sourceStream, cancellationToken, false))
                using (var complexReadTimeout = cancellableStream.SlidingReadTimeout(
                    TimeSpan.FromSeconds(_appSettings.CloudDriveServiceUploadTimeoutInSeconds), 
                    _appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond, 
                    _appSettings.MaxConsecutiveSlowUploadEvents, 
                    UploadTimeout,
                    null))
                using (var throttledStream = new ThrottledStream(cancellableStream, _getMaxUploadBytesPerSecond, _getMaxSleepTimeInMilliseconds, false))
                using (var streamContent = new AmazonStreamContent(throttledStream, _appSettings.CloudDriveServiceUploadNetworkBuffer, cancellationToken))
                {
                    var uploadPartRequest = CreateUploadPartRequest(streamContent, md5, multipartUploadRecord);
                    var request = await UploadPartRequestToHttpRequestMessage(uploadPartRequest).ConfigureAwait(false);

                    // The start and finish log lines bracket the whole SendAsync for the part,
                    // including any throttling delays, so the gap between them is the part's full
                    // transfer time.
                    App.Logger.Information($"Start uploading part {multipartUploadRecord.PartId} for file {uploadRecord.Path}");
                    using (var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        App.Logger.Information($"Finished uploading part {multipartUploadRecord.PartId} for file {uploadRecord.Path}");
                        return await response.TryReadAsAmazonResponseAsync<UploadPartResponse>().ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Completes a multipart upload after all parts are sent.
        /// </summary>
        /// <param name="completeMultipartUploadRequest">The parameters to the call.</param>
        /// <param name="cancellationToken">The token to cancel the call.</param>
        /// <returns>Returns a <see cref="Task"/> with the metadata of the content uploaded.</returns>
        /// <exception cref="AmazonHttpUnauthorizedException">
        ///     Exception thrown in case of 401.
        /// </exception>
        /// <exception cref="AmazonHttpTransientException">
        ///     A transient exception can be thrown for different reasons like: communication problem generating an 
        ///     <see cref="HttpRequestException"/> or a transient errors like those with status 500 -
        ///         <see cref="HttpStatusCode.InternalServerError"/>, 503 - <see cref="HttpStatusCode.ServiceUnavailable"/>
        ///         or 429 - <see cref="HttpStatusCode.TooManyRequests"/>
        /// </exception>
        /// <exception cref="AmazonHttpException">
        ///     Exception thrown in case of an invalid request.
        /// </exception>
        /// <exception cref="AmazonHttpAuthenticationException">
        ///     Exception thrown in case of 403. This can be thrown when lacking permissions.
        /// </exception>
        /// <exception cref="HttpRequestException">
        ///     Exception thrown in case of communication error. 
        /// </exception>
        /// <exception cref="JsonReaderException">
        ///     Exception thrown in case the response couln't be cast to the valid type.
        /// </exception>
        public virtual async Task<AmazonHttpResponse<CompleteMultipartUploadResponse>> CompleteMultipartUpload(
            CompleteMultipartUploadRequest completeMultipartUploadRequest, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var request = await CompleteMultipartUploadRequestToHttpRequestMessage(completeMultipartUploadRequest)
                                .ConfigureAwait(false);
            using (var responseMessage = await Client.SendAsync(request, cancellationToken)
                                                .ConfigureAwait(false))
            {
                var response = await responseMessage.TryReadAsAmazonResponseAsync<CompleteMultipartUploadResponse>()
                                                    .ConfigureAwait(false);
                return response;
            }
        }

        /// <summary>
        /// Returns the parts and their status with an upload.
        /// </summary>
        /// <param name="nodeId">The node id to query the progress for.</param>
        /// <param name="uploadId">The upload id to query the progress for.</param>
        /// <param name="cancellationToken">The token to cancel the call.</param>
        /// <returns>Returns a task with the parts data.</returns>
        /// <exception cref="ArgumentNullException">Argument null exception. This can happen if the node id or the upload id is null.</exception>
        /// <exception cref="AmazonHttpUnauthorizedException">
        ///     Exception thrown in case of 401.
        /// </exception>
        /// <exception cref="AmazonHttpTransientException">
        ///     A transient exception can be thrown for different reasons like: communication problem generating an 
        ///     <see cref="HttpRequestException"/> or a transient errors like those with status 500 -
        ///         <see cref="HttpStatusCode.InternalServerError"/>, 503 - <see cref="HttpStatusCode.ServiceUnavailable"/>
        ///         or 429 - <see cref="HttpStatusCode.TooManyRequests"/>
        /// </exception>
        /// <exception cref="AmazonHttpException">
        ///     Exception thrown in case of an invalid request.
        /// </exception>
        /// <exception cref="AmazonHttpAuthenticationException">
        ///     Exception thrown in case of 403. This can be thrown when lacking permissions.
        /// </exception>
        /// <exception cref="HttpRequestException">
        ///     Exception thrown in case of communication error. 
        /// </exception>
        /// <exception cref="JsonReaderException">
        ///     Exception thrown in case the response couln't be cast to the valid type.
        /// </exception>
        public virtual async Task<AmazonHttpResponse<GetMultipartUploadProgressResponse>> GetMultipartUploadProgress(
            string nodeId,
            string uploadId,
            CancellationToken cancellationToken)
        {
            // The node id and upload id are checked before the cancellation check, so a null id
            // always throws ArgumentNullException, even when the token is already cancelled.
            if (nodeId == null)
                throw new ArgumentNullException(nameof(nodeId));

            if (uploadId == null)
                throw new ArgumentNullException(nameof(uploadId));

            cancellationToken.ThrowIfCancellationRequested();
            var request = new GetMultipartUploadProgressRequest(nodeId, uploadId);

            var httpRequestMessage = await GetMultipartUploadProgressRequestToHttpRequestMessage(request)
                .ConfigureAwait(false);

            using (var httpResponseMessage = await Client.SendAsync(httpRequestMessage, cancellationToken)
                                                            .ConfigureAwait(false))
            {
                return await httpResponseMessage.TryReadAsAmazonResponseAsync<GetMultipartUploadProgressResponse>()
                                                .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Aborts a multipart upload if interrupted, useful to remove unused parts.
        /// </summary>
        /// <param name="nodeId">The node from which to abort the upload.</param>
        /// <param name="uploadId">The upload id to abort.</param>
        /// <param name="cancellationToken">The token to cancel the call.</param>
        /// <returns>Returns a task with the result of the abort.</returns>
        /// <exception cref="ArgumentNullException">Argument null exception. This can happen if the node id or the upload id is null.</exception>
        /// <exception cref="AmazonHttpUnauthorizedException">
        ///     Exception thrown in case of 401.
        /// </exception>
        /// <exception cref="AmazonHttpTransientException">
        ///     A transient exception can be thrown for different reasons like: communication problem generating an 
        ///     <see cref="HttpRequestException"/> or a transient errors like those with status 500 -
        ///         <see cref="HttpStatusCode.InternalServerError"/>, 503 - <see cref="HttpStatusCode.ServiceUnavailable"/>
        ///         or 429 - <see cref="HttpStatusCode.TooManyRequests"/>
        /// </exception>
        /// <exception cref="AmazonHttpException">
        ///     Exception thrown in case of an invalid request.
        /// </exception>
        /// <exception cref="AmazonHttpAuthenticationException">
        ///     Exception thrown in case of 403. This can be thrown when lacking permissions.
        /// </exception>
        /// <exception cref="HttpRequestException">
        ///     Exception thrown in case of communication error. 
        /// </exception>
        /// <exception cref="JsonReaderException">
        ///     Exception thrown in case the response couln't be cast to the valid type.
        /// </exception>
        public virtual async Task<AmazonHttpResponse<AbortMultipartUploadResponse>> AbortMultipartUpload(
            string nodeId,
            string uploadId,
            CancellationToken cancellationToken)
        {
            if (nodeId == null)
                throw new ArgumentNullException(nameof(nodeId));

            if (uploadId == null)
                throw new ArgumentNullException(nameof(uploadId));

            cancellationToken.ThrowIfCancellationRequested();
            var request = new AbortMultipartUploadRequest(nodeId, uploadId);

            var httpRequestMessage = await AbortMultipartUploadRequestToHttpRequestMessage(request).ConfigureAwait(false);
            using (var httpResponseMessage = await Client.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(false))
            {
                return await httpResponseMessage.TryReadAsAmazonResponseAsync<AbortMultipartUploadResponse>().ConfigureAwait(false);
            }
        }

        async Task<HttpRequestMessage> AbortMultipartUploadRequestToHttpRequestMessage(AbortMultipartUploadRequest abortMultipartUploadRequest)
        {
            var queryParameters = abortMultipartUploadRequest.ToUrlEncodedQuery();
            // The format string has one slot, so only NodeId goes into the path. The upload id is
            // carried in the encoded query instead.
            var endpointPath = string.Format(AbortMultipartUploadEndpoint,
                                             abortMultipartUploadRequest.NodeId);
            var url = await GetContentUrl(endpointPath, queryParameters).ConfigureAwait(false);
            var requestMessage = CreateRequest(HttpMethod.Delete, url, new AmazonHttpRequestProperties
            {
                MethodName = "AbortMultipartUpload"
            });
            var headers = abortMultipartUploadRequest.Headers ?? new NameValueCollection();

            foreach (string key in headers?.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }

        async Task<HttpRequestMessage> GetMultipartUploadProgressRequestToHttpRequestMessage(
            GetMultipartUploadProgressRequest getMultipartUploadProgressRequest)
        {
            var queryParameters = getMultipartUploadProgressRequest.ToUrlEncodedQuery();
            var endpointPath = string.Format(GetMultipartUploadProgressEndpoint,
                                             getMultipartUploadProgressRequest.NodeId);
            var url = await GetContentUrl(endpointPath, queryParameters).ConfigureAwait(false);
            var requestMessage = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties
            {
                MethodName = "GetMultipartUploadProgress"
            });
            var headers = getMultipartUploadProgressRequest.Headers ?? new NameValueCollection();

            foreach (string key in headers?.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }

        async Task<HttpRequestMessage> CompleteMultipartUploadRequestToHttpRequestMessage(
            CompleteMultipartUploadRequest completeMultipartUploadRequest)
        {
            var queryParameters = completeMultipartUploadRequest.ToUrlEncodedQuery();
            var endpointPath = string.Format(CompleteMultipartUploadEndpoint,
                                              completeMultipartUploadRequest.NodeId);

            var url = await GetContentUrl(endpointPath, queryParameters).ConfigureAwait(false);
            var requestMessage = CreateRequest(HttpMethod.Post, url, new AmazonHttpRequestProperties
            {
                MethodName = "CompleteMultipartUpload"
            });
            var headers = completeMultipartUploadRequest.Headers ?? new NameValueCollection();

            foreach (string key in headers?.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }
        

        /// <summary>
        /// Builds the request message that uploads a single part of a multipart upload,
        /// with the part's headers and content.
        /// </summary>
        /// <param name="uploadPartRequest">The upload part request parameters.</param>
        /// <returns>An ethereal instance of the request message which has to be sent.</returns>
        async Task<HttpRequestMessage> UploadPartRequestToHttpRequestMessage(UploadPartRequest uploadPartRequest)
        {
            var queryParameters = uploadPartRequest.ToUrlEncodedQuery();
            // The path takes the node id first and the part number second, matching the two slots
            // in UploadPartEndpoint.
            var endpointPath = string.Format(UploadPartEndpoint,
                                            uploadPartRequest.NodeId,
                                            uploadPartRequest.PartNumber);
            var url = await GetContentUrl(endpointPath, queryParameters).ConfigureAwait(false);
            var requestMessage = CreateRequest(HttpMethod.Put, url, new AmazonHttpRequestProperties
            {
                MethodName = "UploadPart"
            });
            var headers = uploadPartRequest.Headers ?? new NameValueCollection();

            foreach (string key in headers?.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            // The request takes the throttled stream content as its body. That content is disposed
            // by the caller's using blocks and not by this method.
            requestMessage.Content = uploadPartRequest.Content;
            return requestMessage;
        }

        /// <summary>
        /// Initiates a request for a multipart upload operation.
        /// </summary>
        /// <param name="initiateMultipartUploadRequest">The request parameters.</param>
        /// <returns>An ethereal instance of the request message which has to be sent.</returns>
        async Task<HttpRequestMessage> InitiateMultipartUploadRequestToHttpRequestMessage(InitiateMultipartUploadRequest initiateMultipartUploadRequest)
        {
            var queryParameters = initiateMultipartUploadRequest.ToUrlEncodedQuery();
            // A PUT request targets an existing node, so its id is appended to the path. Any other
            // method posts to the bare endpoint, which creates a new node. The chosen method also
            // selects the MethodName label used for the request.
            var overwrite = initiateMultipartUploadRequest.Method == HttpMethod.Put;
            // For example, PUT with node id "abc" gives "/v2/upload/multipart-upload/abc".
            var nodeId = overwrite ? "/" + initiateMultipartUploadRequest.NodeId : string.Empty;
            var endpointPath = InitiateMultipartUploadEndpoint + nodeId;
            var url = await GetContentUrl(endpointPath, queryParameters).ConfigureAwait(false);
            const string methodNamePut = "InitiateMultipartUploadPut";
            const string methodNamePost = "InitiateMultipartUploadPost";
            var requestMessage = CreateRequest(initiateMultipartUploadRequest.Method, url, new AmazonHttpRequestProperties
            {
                MethodName = overwrite ? methodNamePut : methodNamePost
            });
            // When the request carries no headers, an empty collection is used so that the loop
            // below simply adds nothing.
            var headers = initiateMultipartUploadRequest.Headers ?? new NameValueCollection();

            foreach (string key in headers?.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }

        async Task<string> GetContentUrl(string path, string query = null)
        {
            var endpointsResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            var response = (GetEndpointsResponse)endpointsResponse;
            // Every endpoint path is resolved against the cached contentUrl. Setting Path replaces
            // any path already on that base URL.
            var builder = new UriBuilder(response.contentUrl)
            {
                Path = path
            };

            // The query string is set only when it is non-empty, so the built URL never ends in a
            // bare "?".
            if (!string.IsNullOrEmpty(query))
            {
                builder.Query = query;
            }

            return builder.Uri.ToString();
        }

        /// <summary>
        /// Creates a part request for the content that the stream represent.
        /// </summary>
        /// <param name="streamContent">The stream with the content to upload.</param>
        /// <param name="md5">The md5 hash of the content to be uploaded.</param>
        /// <param name="multipartUploadRecord">The part to be uploaded, the part with its coordinates(i.e. nodeid and uploadid)</param>
        /// <returns>An instance of the upload part request.</returns>
        UploadPartRequest CreateUploadPartRequest(AmazonStreamContent streamContent, string md5, MultipartUploadRecord multipartUploadRecord)
        {
            // The MD5 is written back to the record here as well, keeping the record in step with
            // the headers built below even when this method is called on its own.
            multipartUploadRecord.Md5 = md5;
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = md5 ?? Guid.NewGuid().ToString("n")
            };
            // Content-Length comes from the record's Size and not from the stream. The stream must
            // therefore yield exactly Size bytes, or the request body will not match its declared
            // length.
            streamContent.Headers.ContentLength = multipartUploadRecord.Size;
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // Content-MD5 is set only when a hash exists. A null or blank md5 leaves this header
            // off, but the x-amzn-part-md5 header below is still added with whatever value md5
            // holds.
            if (!string.IsNullOrWhiteSpace(md5))
            {
                streamContent.Headers.ContentMD5 = md5.ToByteArray();
            }

            var uploadPartRequest = new UploadPartRequest
            {
                UploadId = multipartUploadRecord.UploadId,
                NodeId = multipartUploadRecord.NodeId,
                PartNumber = multipartUploadRecord.PartId,
                PartSize = multipartUploadRecord.Size,
                Headers = new NameValueCollection { { "x-amzn-part-md5", md5 } },
                Content = streamContent
            };
            return uploadPartRequest;
        }

        void UploadTimeout(CancellableStream s, ObservableStreamTimeoutReason reason)
        {
            // The exception text includes the configured limit, which lets a log entry tell a
            // stalled transfer apart from a slow one. Each case also records its own health metric
            // before cancelling the stream.
            switch (reason)
            {
                case ObservableStreamTimeoutReason.ReadTimeout:
                    var readTimeoutException = new ObservableStreamTimeoutException(
                        $"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceUploadTimeoutInSeconds} seconds",
                        reason);
                    App.AddHealthMetric(HealthMetrics.Timeout.UploadPartReadTimeout, 1);
                    // Cancelling the stream with the exception makes the pending read fail, which
                    // aborts SendAsync for this part.
                    s.Cancel(readTimeoutException);
                    break;
                case ObservableStreamTimeoutReason.SlowConnection:
                    var slowConnectionException = new ObservableStreamTimeoutException(
                    $"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond} bytes/second",
                    reason);
                    App.AddHealthMetric(HealthMetrics.Timeout.UploadPartSlowConnection, 1);
                    s.Cancel(slowConnectionException);
                    break;
                default:
                    // Only the two timeout reasons above are expected here. Any other value
                    // throws.
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }
    }
}
