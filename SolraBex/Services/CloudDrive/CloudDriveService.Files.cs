/*
 * Handles the file and folder calls of the cloud-drive client, along with cached endpoint lookup
 * and disposal. Metadata updates resolve a content URL and send a PATCH. Downloads first fetch a
 * record holding the real location, then open a ranged stream to it. CreateFile, UploadFile,
 * ResumeFile and OverwriteFile each build a URL and request, then pass them to the public
 * UploadFileWithTimeoutAsync. That method sends on a background task through a progress-observing,
 * stall-cancelling stream and completes a TaskCompletionSource. Endpoint lookups share the
 * _endpoints field, guarded by _endpointsUpdating; Dispose releases that guard and the
 * endpoint-change subject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Client service to access the CloudDrive Web Services. 
    /// </summary>
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
    {
        #region Account And Settings APIs
        /// <summary>
        /// Explicit interface implementation that delegates to InternalGetEndpoints. An async
        /// method never returns a null task, so the null guard only fixes the failure message if
        /// that ever changes.
        /// </summary>
        Task<AmazonHttpResponse<GetEndpointsResponse>> IEndpointsProvider.GetCachedEndpoints()
            => InternalGetEndpoints() ?? throw new InvalidOperationException("[NullGuard] Return value of method '" + "System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetEndpointsResponse>>" + " " + "Amazon.CloudDrive.Services.CloudDrive.CloudDriveService" + "::" + "Amazon.CloudDrive.Services.IEndpointsProvider.GetCachedEndpoints" + "()" + "' is null.");

        /// <summary>
        /// Refreshes the shared endpoint set at most once per expiry, even when many callers arrive
        /// together, and returns the _endpoints field rather than the fetched response.
        /// </summary>
        private async Task<AmazonHttpResponse<GetEndpointsResponse>> InternalGetEndpoints()
        {
            // The first expiry check, outside the lock, lets callers skip waiting entirely while
            // the cached endpoints are still fresh.
            if (EndpointsExpired)
            {
                try
                {
                    // Waiting here serialises refreshes: only one caller at a time can reach
                    // GetEndpoints.
                    await _endpointsUpdating.WaitAsync().ConfigureAwait(false);

                    // enter the critical area
                    if (EndpointsExpired)
                    {

                        // The response is kept only for its error. The method returns _endpoints,
                        // so the refreshed set must reach that field for callers to see it.
                        var endpoints = await GetEndpoints().ConfigureAwait(false);

                        // If we don't have a valid set of endpoints when this runs the first time then we're probably in bad shape. 
                        if (_endpoints == null)
                        {
                            // Reached only when no endpoint set has ever been cached, so there is
                            // nothing older to fall back on. The failed response is turned into an
                            // exception for the caller.
                            throw endpoints.ToException();
                        }
                    }
                }
                finally
                {
                    // Releasing in finally frees the next waiter even when GetEndpoints or the
                    // first-run throw fails.
                    _endpointsUpdating.Release();
                }
            }
            // A caller that found the endpoints fresh returns this cached value without touching
            // the lock.
            return _endpoints;
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Standard dispose pattern. The real release work is in the virtual overload, so
        /// subclasses can extend it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer work to skip here, but suppressing keeps the pattern intact
            // for subclasses that add one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed members are released only when disposing is true. The null-conditional calls
        /// tolerate fields that were never created.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _endpointsChangingSubject?.Dispose();
                _endpointsUpdating?.Dispose();
            }
        }
        #endregion

        #region Metadata And Node APIs

        /// <summary>
        /// This Api updates additional metadata on an existing node. 
        /// </summary>
        public async Task<AmazonHttpResponse<Node>> SetFileMetadata(string nodeId, CloudDriveFileMetadata metadata)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] " + nameof(nodeId) + " is null.");
            }
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] " + nameof(metadata) + " is null.");
            }
            // The node id is appended directly to the "nodes/" path, so it must already be safe to
            // use in a URL.
            var contentUrl = await GetContentUrl("nodes/" + nodeId).ConfigureAwait(false);
            var response = await PerformPatchRequest(contentUrl, metadata).ConfigureAwait(false);
            // The PATCH response body is read as the updated node.
            return response.TryReadAs<Node>();
        }

        /// <summary>
        /// Get the file payload
        /// An API to download the content of a file. This API returns a 302 redirect to a URL where the content can be downloaded. 
        /// Clients are recommended to handle this redirection and download the file from the headers URL.
        /// </summary>
        public async Task<AmazonHttpResponse<ObservableStream>> DownloadFile(string nodeId, long? byteFrom = 0, long? byteTo = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), $"[NullGuard] {nameof(nodeId)} is null.");
            }

            try
            {
                // Never sent: this placeholder message is replaced once the real download location
                // is known.
                var httpRequestMessage = new HttpRequestMessage();
                // Picks the service path for the current marketplace (see GetDownloadPath). The
                // default marketplace also gets a download=true query flag.
                string downloadUrl = GetDownloadPath(nodeId, ServiceHost.MarketPlaceId);
                if (ServiceHost.MarketPlaceId == Marketplaces.Default.Id) downloadUrl = downloadUrl + "?" + "download=true";
                var contentUrl = await GetContentUrl(downloadUrl).ConfigureAwait(false);

                // This GET does not return file bytes. It returns a record whose Uri is the
                // location the bytes are actually fetched from.
                var response = await PerformGetRequest(contentUrl, null);
                var amazonHttpResponse = response.TryReadAs<RecipeResponse>();
                // The second request goes straight to that Uri and bypasses the content-URL
                // resolution.
                httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, amazonHttpResponse.Data.Uri);
                // With the defaults (byteFrom 0, byteTo null) the header is "bytes=0-", meaning
                // the whole file. For example, byteFrom 100 and byteTo 199 asks for 100 bytes. A
                // null byteFrom sends no Range header at all.
                if (byteFrom != null)
                {
                    var range = new RangeHeaderValue(byteFrom, byteTo);
                    httpRequestMessage.Headers.Range = range;
                }
                // The stream's stall and slow-transfer limits come from application settings, so
                // how long a download may stall is configured there, not here.
                return await GetStreamAsync(httpRequestMessage, timeoutConfiguration: ObservableStreamTimeoutConfiguration.FromApplicationSettings(_appSettings), cancellationToken: cancellationToken);
            }
            catch (Exception e)
            {
                // Every failure, including a missing record or Uri, is logged with the node id and
                // byte range (null shown as "null" or 0) before being rethrown.
                e.TrackSentry(Result.Downloading, extra: new Dictionary<string, object>
                {
                    [DiagnosticsReport.DownloadRequestID] = nodeId ?? "null",
                    ["byteFrom"] = byteFrom ?? 0,
                    ["byteTo"] = byteTo ?? 0
                });
                // A bare throw rethrows the original exception and keeps its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Creates the file.
        /// </summary>
        public async Task<AmazonHttpResponse<TResult>> CreateFile<TResult>(CloudDriveFileMetadata metadata, Stream rawStream, string localId = null, SuppressFileUpload? suppress = SuppressFileUpload.Deduplication, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] " + nameof(metadata) + " is null.");
            }
            if (rawStream == null)
            {
                throw new ArgumentNullException(nameof(rawStream), "[NullGuard] " + nameof(rawStream) + " is null.");
            }
            // Builds the POST query: for example, suppress Deduplication and localId "x" give
            // "?suppress=deduplication&localId=x". A null suppress with a localId gives
            // "?localId=x".
            var contentUrl = await GetContentUrl("nodes").ConfigureAwait(false);
            if (suppress != null || !string.IsNullOrWhiteSpace(localId))
            {
                contentUrl += $"?";
            }
            if (suppress != null)
            {
                contentUrl += $"suppress={suppress.Value.ToString().ToLower()}";
            }
            if (suppress != null && localId != null)
            {
                contentUrl += $"&";
            }
            if (localId != null)
            {
                contentUrl += $"localId={localId}";
            }

            using (
                var str =
                    new AmazonStreamContent(rawStream, bufferSize: _appSettings.CloudDriveServiceUploadNetworkBuffer,
                            cancellationToken: cancellationToken))
            {
                // The multipart boundary is a run of dashes plus the current tick count. The JSON
                // metadata goes in a part named "metadata".
                var multiPartContent = new MultipartFormDataContent("--------------------" + DateTime.Now.Ticks)
                {
                    {new StringContent(JsonConvert.SerializeObject(metadata)), "metadata"}
                };
                // The packer callback adds the file part after the metadata part, so the multipart
                // body lists metadata first and then the file.
                var response = await UploadFileWithTimeoutAsync<TResult>(
                    rawStream,
                    metadata.Md5,
                    new HttpRequestMessage(HttpMethod.Post, contentUrl),
                    cancellationToken, c => { multiPartContent.Add(c); return multiPartContent; }).ConfigureAwait(false);

                // No method name is passed, so the caller-member attribute records "CreateFile".
                var props = ConvertStreamToProperties(rawStream);
                props[DiagnosticsReport.UploadRequestID] = response.AmazonRequestId;
                props[DiagnosticsReport.CloudDriveClientSideId] = localId;

                // Conflict, OK and Accepted all count as a finished request. The server's own
                // response, with its typed data, is returned unchanged.
                if (response.StatusCode == System.Net.HttpStatusCode.Conflict || response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    props["CloudDriveServcie_ServerResponseForUploadRequest"] = response.RawBody;
                    cancellationToken.ThrowBreadcrumb(Result.UploadRequestSucceeded, props);
                    return response;
                }

                // For any other status, a fresh response with no typed data is returned. Only the
                // request, status, id and error fields are copied into it.
                var cloudNode = new AmazonHttpResponse<TResult>();
                AmazonHttpResponse cloudResponse = cloudNode;
                // The base-typed variable lets the generic response go through the non-generic
                // copy helper by ref.
                SetGenericProperties(ref cloudResponse, response);
                props["CloudDriveServcie_ServerResponseForUploadRequest"] = cloudNode.RawBody;

                // Log only for service errors (AmazonShardTimeout, InternalServerError, etc)
                // and uploads aborted by us with 0 body (AbortedByClient)
                if (response.ErrorType != null || cloudNode.RawBody.Length == 0)
                {
                    // The client-side id is attached to the exception data so the failure can be
                    // matched to the local item.
                    var ex = new CloudUploadException(ExceptionType.UploadRequestFailed, cloudNode.StatusCode.ToString(), cloudNode.AmazonRequestId, cloudNode.Error);
                    ex.Data.Add(DiagnosticsReport.CloudDriveClientSideId, localId);
                    cancellationToken.TrackSentry(Result.UploadRequestFailed, ex, props);
                    App.AddHealthMetric(HealthMetrics.Failure.CloudUploadExceptionCreateFileResponseException,
                        1, $"{response.StatusCode} {nameof(CreateFile)}");
                }
                
                return cloudNode;
            }
        }

        /// <summary>
        /// Uploads a file.
        /// </summary>
        public async Task<AmazonHttpResponse<TResult>> UploadFile<TResult>(UploadRequest metadata, Stream rawStream, string md5, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            if (rawStream == null)
            {
                throw new ArgumentNullException(nameof(rawStream), "[NullGuard] " + nameof(rawStream) + " is null.");
            }
            if (md5 == null)
            {
                throw new ArgumentNullException(nameof(md5), "[NullGuard] " + nameof(md5) + " is null.");
            }

            // Chooses the method name that ConvertStreamToProperties records for diagnostics.
            var method = md5 == null ? "CreateFile" : "UploadFile";
            var extra = ConvertStreamToProperties(rawStream, method);

            var isAbortedByClient = false;
            CancellationTokenRegistration cancellationTokenRegistration = default;
            try
            {
                // The registration records an "aborted by client" breadcrumb if the token fires
                // while the upload is running. It is disposed in finally.
                cancellationTokenRegistration = cancellationToken.RegisterSentryBreadcrumb(Result.AbortedByClient, extra);
                // Set before any awaited work, so an exception thrown from here on leaves the flag
                // true. The finally block then records AbortedByClient.
                isAbortedByClient = true;

                // The query string is built from the upload request. The PUT goes to the tree path
                // rather than the nodes path.
                var contentUrl = await GetContentUrl("tree" + metadata.ToUrlEncodedQuery()).ConfigureAwait(false);
                using (
                    var request = new HttpRequestMessage(HttpMethod.Put, contentUrl))
                {
                    // These headers ask the server to overwrite, and they carry the file's name
                    // and kind, since no metadata part is sent.
                    request.Headers.Add("x-cd-overwrite", "true");
                    request.Headers.Add("x-cd-name", metadata.Name);
                    request.Headers.Add("x-cd-kind", "FILE");
                    var response = await UploadFileWithTimeoutAsync<TResult>(
                        rawStream,
                        md5,
                        request,
                        cancellationToken).ConfigureAwait(false);
                    // The flag is recomputed from the status. After this line it is true only when
                    // the server answered OK, and that decides the breadcrumb in finally.
                    isAbortedByClient = response.StatusCode == System.Net.HttpStatusCode.OK;

                    var props = extra;
                    props[DiagnosticsReport.UploadRequestID] = response.AmazonRequestId;

                    // An error type on the response marks a service-level failure. It is logged
                    // and counted, but the response is still returned rather than thrown.
                    if (response.ErrorType != null)
                    {
                        var ex = new CloudUploadException(ExceptionType.UploadRequestFailed,
                            response.StatusCode.ToString(), response.AmazonRequestId, response.Error);
                        cancellationToken.TrackSentry(Result.UploadRequestFailed, ex, props);
                        App.AddHealthMetric(HealthMetrics.Failure.CloudUploadExceptionUploadFileResponseException, 1,
                            $"{response.ErrorType} {method} {request.Method} {request.RequestUri}");
                    }
                    else
                    {
                        cancellationToken.ThrowBreadcrumb(Result.UploadRequestSucceeded, props);
                    }

                    return response;
                }
            }
            finally
            {
                // Disposing first ensures the abort breadcrumb cannot fire after the method has
                // finished.
                cancellationTokenRegistration.Dispose();
                // Runs on every exit path, including exceptions, so each call leaves one final
                // breadcrumb chosen by isAbortedByClient.
                cancellationToken.ThrowBreadcrumb(isAbortedByClient ? Result.AbortedByClient : Result.UploadRequestSucceeded, extra);
            }
        }

        /// <summary>
        /// Resumes file upload.
        /// </summary>
        public async Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>(GetNodeResumeResponse resumeInfo, Stream rawStream, string md5, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            if (resumeInfo == null)
            {
                throw new ArgumentNullException(nameof(resumeInfo), "[NullGuard] " + nameof(resumeInfo) + " is null.");
            }
            if (rawStream == null)
            {
                throw new ArgumentNullException(nameof(rawStream), "[NullGuard] " + nameof(rawStream) + " is null.");
            }
            if (md5 == null)
            {
                throw new ArgumentNullException(nameof(md5), "[NullGuard] " + nameof(md5) + " is null.");
            }

            // Unlike UploadFile, the recorded method name is fixed to this method.
            var method = nameof(ResumeFile);
            var extra = ConvertStreamToProperties(rawStream, method);

            CancellationTokenRegistration cancellationTokenRegistration = default;
            var isAbortedByClient = false;
            try
            {
                cancellationTokenRegistration = cancellationToken.RegisterSentryBreadcrumb(Result.AbortedByClient, extra);
                isAbortedByClient = true;

                // The resume PUT targets the upload URL for the resume record's node id.
                var contentUrl = await GetUploadUrl(resumeInfo.NodeId, null);

                using (var request = new HttpRequestMessage(HttpMethod.Put, contentUrl))
                {
                    // Resuming always overwrites. No name or kind headers are sent because the
                    // node already exists.
                    request.Headers.Add("x-cd-overwrite", "true");
                    var response = await UploadFileWithTimeoutAsync<TResult>(
                        rawStream,
                        md5,
                        request,
                        cancellationToken).ConfigureAwait(false);

                    // Same flag handling as UploadFile: true after this line only for an OK
                    // status.
                    isAbortedByClient = response.StatusCode == System.Net.HttpStatusCode.OK;

                    var props = extra;
                    props[DiagnosticsReport.UploadRequestID] = response.AmazonRequestId;

                    // Service errors are logged and counted under the upload-file metric, and the
                    // response is still returned to the caller.
                    if (response.ErrorType != null)
                    {
                        var ex = new CloudUploadException(ExceptionType.UploadRequestFailed,
                            response.StatusCode.ToString(), response.AmazonRequestId, response.Error);
                        cancellationToken.TrackSentry(Result.UploadRequestFailed, ex, props);
                        App.AddHealthMetric(HealthMetrics.Failure.CloudUploadExceptionUploadFileResponseException, 1,
                            $"{response.ErrorType} {method} {request.Method} {request.RequestUri}");
                    }
                    else
                    {
                        cancellationToken.ThrowBreadcrumb(Result.UploadRequestSucceeded, props);
                    }

                    return response;
                }
            }
            finally
            {
                // Same clean-up order as UploadFile: stop the abort registration, then record the
                // final breadcrumb.
                cancellationTokenRegistration.Dispose();
                cancellationToken.ThrowBreadcrumb(isAbortedByClient ? Result.AbortedByClient : Result.UploadRequestSucceeded, extra);
            }
        }

        /// <summary>
        /// Overwrites file provided nodeId.
        /// </summary>
        public async Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>(CloudDriveFileMetadata metadata, string nodeId, Stream rawStream, string md5, bool enforceContentVersion = false, int previousContentVersion = 0, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] " + nameof(metadata) + " is null.");
            }
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] " + nameof(nodeId) + " is null.");
            }
            if (rawStream == null)
            {
                throw new ArgumentNullException(nameof(rawStream), "[NullGuard] " + nameof(rawStream) + " is null.");
            }
            if (md5 == null)
            {
                throw new ArgumentNullException(nameof(md5), "[NullGuard] " + nameof(md5) + " is null.");
            }

            var method = nameof(OverwriteFile);
            var extra = ConvertStreamToProperties(rawStream, method);

            CancellationTokenRegistration cancellationTokenRegistration = default;
            var isAbortedByClient = false;
            try
            {
                cancellationTokenRegistration = cancellationToken.RegisterSentryBreadcrumb(Result.AbortedByClient, extra);
                isAbortedByClient = true;

                // The node id becomes the localId query value (for example "?localId=abc"),
                // because GetUploadUrl is called with a null suppress.
                var contentUrl = await GetUploadUrl(nodeId, null);
                using (var request = new HttpRequestMessage(HttpMethod.Put, contentUrl))
                {
                    // Unlike the other uploads, the overwrite header here carries
                    // enforceContentVersion, written as "True" or "False". The expected prior
                    // version is sent alongside it.
                    request.Headers.Add("x-cd-overwrite", enforceContentVersion.ToString());
                    request.Headers.Add("x-cd-content-version", previousContentVersion.ToString());
                    var response = await UploadFileWithTimeoutAsync<TResult>(
                        rawStream,
                        md5,
                        request,
                        cancellationToken).ConfigureAwait(false);
                    var props = extra;
                    props[DiagnosticsReport.UploadRequestID] = response.AmazonRequestId;

                    // Service errors are counted under the overwrite-specific metric. The response
                    // is returned either way.
                    if (response.ErrorType != null)
                    {
                        var ex = new CloudUploadException(ExceptionType.UploadRequestFailed, response.StatusCode.ToString(), response.AmazonRequestId, response.Error);;
                        cancellationToken.TrackSentry(Result.UploadRequestFailed, ex, props);
                        App.AddHealthMetric(HealthMetrics.Failure.CloudUploadExceptionOverwriteFileResponseException, 1, $"{response.ErrorType} {method} {request.Method} {request.RequestUri}");
                    }
                    else
                    {
                        cancellationToken.ThrowBreadcrumb(Result.UploadRequestSucceeded, props);
                    }
                    
                    return response;
                }
            }
            finally
            {
                // Always records a final breadcrumb with the stream properties built at the start.
                cancellationTokenRegistration.Dispose();
                cancellationToken.ThrowBreadcrumb(isAbortedByClient ? Result.AbortedByClient : Result.UploadRequestSucceeded, extra);
            }
        }

        /// <summary>
        /// Builds the diagnostics property bag for an upload. The method name defaults to the
        /// caller's member name through CallerMemberName.
        /// </summary>
        private AmazonHttpRequestProperties ConvertStreamToProperties(Stream rawStream, [CallerMemberName] string methodName = null)
        {
            var properties = new AmazonHttpRequestProperties();
            properties.MethodName = methodName;

            // A plain file stream supplies its path as the file name.
            if (rawStream is FileStream fileStream)
            {
                properties.FileName = fileStream.Name;
            }

            // An ObservableStream wrapping a file stream uses its own Name instead. Any other
            // stream leaves FileName unset.
            if (rawStream is ObservableStream observableStream && observableStream.InnerStream is FileStream)
            {
                properties.FileName = observableStream.Name;
            }

            return properties;
        }

        /// <summary>
        /// Upload file with timeout handling
        /// </summary>
        public Task<AmazonHttpResponse<TResult>> UploadFileWithTimeoutAsync<TResult>(Stream rawStream, string md5, HttpRequestMessage request, CancellationToken cancellationToken, Func<HttpContent, HttpContent> contentPacker = null) where TResult : class, new()
        {
            // Argument and readability checks run synchronously, so these errors throw at the call
            // site instead of faulting the returned task.
            if (rawStream == null)
            {
                throw new ArgumentNullException(nameof(rawStream), "[NullGuard] " + nameof(rawStream) + " is null.");
            }
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request), "[NullGuard] " + nameof(request) + " is null.");
            }

            if (!rawStream.CanRead)
            {
                throw new StreamNotReadableException("The stream doesn't support reading, which means we cannot upload.");
            }
            
            // With no packer, the file content becomes the request body unchanged. CreateFile
            // passes one that wraps it in multipart content.
            contentPacker = contentPacker ?? (c => c);

            // The task completes from any of three places: the send result, a caught exception, or
            // the UploadTimeout callback. TrySet* makes only the first completion take effect.
            var tcs = new TaskCompletionSource<AmazonHttpResponse<TResult>>();
            // The send runs on the thread pool and is not awaited here. Callers get tcs.Task
            // immediately.
            Task.Run( async () => {
                // Progress is reported in about 100 steps per upload.
                const int ticks = 100;
                // The setting caps the number of loop passes. The loop exits early on success or
                // cancellation.
                var retries = _appSettings.CloudDriveServiceUploadMaxRetries;
                var count = 0;

                // Reading Length requires a seekable stream; a non-seekable one throws on the
                // background task and is never caught.
                var length = rawStream.Length;
                // For example, 5,000 bytes gives a step of 50. Anything under 100 bytes gives 0,
                // which is raised to 1 so that progress still advances.
                var step = (length / ticks > 0) ? length / ticks : 1;
                
                do
                {
                    try
                    {
                        using (var cts = cancellationToken.LinkedWithTimeout(new TimeSpan(
                        7,
                        0,
                        0,
                        0), AmazonHttpRequestProperties.FromRequest(request)))//This is a work-around to prevent the service client from timing-out prematurely
                        using (var overallProgress = rawStream.ObserverWrite(step, cts.Token))
                        {
                            // cancel us if the stream is taking too long
                            var s = new CancellableStream(overallProgress, cts, _appSettings.CloudDriveServiceUploadTimeoutInSeconds);
                            // A stall or slow-transfer event cancels the stream and faults tcs
                            // directly, without waiting for the send to fail.
                            s.Timedout += (sender, reason) => UploadTimeout(tcs, s, reason);

                            using (var content = CreateFileUploadStreamContent(s, md5, cts.Token))
                            {
                                // The request body is replaced on each attempt, so a retry sends
                                // the newly wrapped stream.
                                request.Content = contentPacker(content);

                                // Stops before sending if the task was already cancelled.
                                if (tcs.Task.IsCanceled)
                                {
                                    return;
                                }

                                // The client's lifetime of seven days matches the linked token, so
                                // neither one cuts the upload short before the configured stall
                                // limits do.
                                using (var client = await GetHttpClient(DefaultTimeoutProfile, lifeTimeout: TimeSpan.FromDays(7)))
                                {
                                    var response = await UploadFileWithTimeoutAsync<TResult>(client, request, cts.Token).ConfigureAwait(false);
                                    tcs.TrySetResult(response);
                                    // A completed send ends the loop whatever the HTTP status.
                                    // Status-based handling is left to the callers.
                                    break;
                                }   
                            }
                        }
                    }
                    catch (OperationCanceledException oce)
                    {
                        // Throw the underlying timeout if the stream got cancelled
                        tcs.TrySetException(oce);
                        // Cancellation, whether from the caller's token or a stall, is not
                        // retried.
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any other exception faults the task and the loop tries again. Only the
                        // first completion of tcs is seen by the caller.
                        tcs.TrySetException(e);
                    }

                    count++;

                } while (count < retries);
            });

            // tcs.Task is never null, so this guard cannot fire. It only shapes the failure
            // message.
            return tcs.Task ?? throw new InvalidOperationException("[NullGuard] Return value of method '" + "System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>>" + " " + "Amazon.CloudDrive.Services.CloudDrive.CloudDriveService" + "::" + "UploadFileWithTimeoutAsync" + "(" + "System.IO.Stream" + "," + "System.String" + "," + "System.Net.Http.HttpRequestMessage" + "," + "System.Threading.CancellationToken" + "," + "System.Func`2<System.Net.Http.HttpContent,System.Net.Http.HttpContent>" + ")" + "' is null.");
        }

        /// <summary>
        /// Copies the request, status, ETag, id and error fields. The typed data and the raw body
        /// are not copied.
        /// </summary>
        private void SetGenericProperties(ref AmazonHttpResponse cloudNode, AmazonHttpResponse response)
        {
            cloudNode.RequestUrl = response.RequestUrl;
            cloudNode.RequestMethod = response.RequestMethod;
            cloudNode.StatusCode = response.StatusCode;
            cloudNode.ETag = response.ETag;
            cloudNode.AmazonRequestId = response.AmazonRequestId;
            cloudNode.Error = response.Error;
            cloudNode.ErrorType = response.ErrorType;
            cloudNode.ErrorDetails = response.ErrorDetails;
        }

        /// <summary>
        /// Upload file with timeout handling
        /// </summary>
        private async Task<AmazonHttpResponse<TResult>> UploadFileWithTimeoutAsync<TResult>(IHttpClient client, HttpRequestMessage request, CancellationToken cancellationToken) where TResult : class, new()
        {
            // The HTTP response is disposed once it has been read into the service response type.
            using (var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                return await response.TryReadAsAmazonResponseAsync<TResult>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Wraps the upload stream as a form-data part named "file", sent as octet-stream.
        /// </summary>
        private AmazonStreamContent CreateFileUploadStreamContent(Stream stream, string md5, CancellationToken cancellationToken)
        {
            var bufferContent = new AmazonStreamContent(stream, _appSettings.CloudDriveServiceUploadNetworkBuffer, cancellationToken);
            // The part's file name is the MD5 when one is given. Otherwise it is a new GUID in
            // 32-hex-digit form without dashes.
            bufferContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = md5 ?? Guid.NewGuid().ToString("n")
            };
            bufferContent.Headers.TrySetContentLength(stream);
            bufferContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The Content-MD5 header is set only for a non-blank hash.
            if (!string.IsNullOrWhiteSpace(md5))
            {
                bufferContent.Headers.ContentMD5 = md5.ToByteArray();
            }
            return bufferContent;
        }

        /// <summary>
        /// Appends an optional suppress value and localId to the nodes URL. For example, suppress
        /// null and localId "abc" give "?localId=abc". Both present give
        /// "?suppress=deduplication&amp;localId=abc". A null or blank localId and a null suppress
        /// leave the URL bare.
        /// </summary>
        private async Task<string> GetUploadUrl(string localId, SuppressFileUpload? suppress)
        {
            var contentUrl = await GetContentUrl("nodes").ConfigureAwait(false);
            if (suppress != null || !string.IsNullOrWhiteSpace(localId))
            {
                contentUrl += $"?";
            }
            if (suppress != null)
            {
                contentUrl += $"suppress={suppress.Value.ToString().ToLower()}";
            }
            if (suppress != null && !string.IsNullOrWhiteSpace(localId))
            {
                contentUrl += $"&";
            }
            if (!string.IsNullOrWhiteSpace(localId))
            {
                contentUrl += $"localId={localId}";
            }

            return contentUrl;
        }

        /// <summary>
        /// Raised by the stream's Timedout event. Each known reason cancels the stream with a
        /// descriptive exception and faults the upload task with the same exception.
        /// </summary>
        private void UploadTimeout<TResult>(TaskCompletionSource<AmazonHttpResponse<TResult>> tcs, CancellableStream s, ObservableStreamTimeoutReason reason) where TResult : class
        {
            switch (reason)
            {
                case ObservableStreamTimeoutReason.ReadTimeout:
                    var readTimeoutException = new ObservableStreamTimeoutException($"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceUploadTimeoutInSeconds} seconds", reason);

                    // The health metric is recorded before cancelling, so the timeout is counted
                    // even if cancelling throws.
                    App.AddHealthMetric(HealthMetrics.Timeout.UploadReadTimeout);
                    s.Cancel(readTimeoutException);
                    tcs.TrySetException(readTimeoutException);

                    break;
                case ObservableStreamTimeoutReason.SlowConnection:
                    var slowConnectionTimeoutException = new ObservableStreamTimeoutException($"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond} bytes/second", reason);
                    App.AddHealthMetric(HealthMetrics.Timeout.UploadSlowConnection);
                    s.Cancel(slowConnectionTimeoutException);
                    tcs.TrySetException(slowConnectionTimeoutException);
                    break;
                // Any reason not listed throws. The caller of the event then sees an
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        /// <summary>
        /// Download counterpart of UploadTimeout: it counts the metric and cancels the stream.
        /// There is no task to fault here.
        /// </summary>
        private void DownloadTimeout(CancellableStream s, ObservableStreamTimeoutReason reason)
        {
            switch (reason)
            {
                case ObservableStreamTimeoutReason.ReadTimeout:
                    App.AddHealthMetric(HealthMetrics.Timeout.DownloadReadTimeout);
                    s.Cancel(new ObservableStreamTimeoutException($"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceDownloadTimeoutInSeconds} seconds", reason));
                    break;
                case ObservableStreamTimeoutReason.SlowConnection:
                    App.AddHealthMetric(HealthMetrics.Timeout.DownloadSlowConnection);
                    s.Cancel(new ObservableStreamTimeoutException($"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceDownloadMinTransferBytesPerSecond} bytes/second", reason));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        /// <summary>
        /// One specific marketplace id uses the DownloadServicePath format. Every other id,
        /// including null, uses DownloadMicroServicePath. In both cases the node id fills the
        /// format's placeholder.
        /// </summary>
        private static string GetDownloadPath(string nodeId, string marketPlaceId)
        {
            switch (marketPlaceId)
            {
                case "AAHKV2X7AFYLW":
                    return string.Format(DownloadServicePath, nodeId);
                default:
                    return string.Format(DownloadMicroServicePath, nodeId);
            }
        }

        #endregion

        #region Folder And Node APIs

        /// <summary>
        /// This Api updates the metadata information of a node.
        /// </summary>
        public async Task<AmazonHttpResponse<Node>> SetFolderMetadata(string nodeId, CloudDriveFolderMetadata metadata)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] " + nameof(nodeId) + " is null.");
            }
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] " + nameof(metadata) + " is null.");
            }
            var contentUrl = await GetContentUrl("nodes/" + nodeId).ConfigureAwait(false);
            var response = await PerformPatchRequest(contentUrl, metadata).ConfigureAwait(false);
            return response.TryReadAs<Node>();
        }

        /// <summary>
        /// Builds a list query with resourceVersion always first. For example, filters "kind:FILE"
        /// and limit 10 give "?resourceVersion=V2&amp;filters=kind:FILE&amp;limit=10". A bool is
        /// written as "True" or "False". Values are appended as given.
        /// </summary>
        private string BuildListQueryParameters(string filters = null, string startToken = null, string sort = null, int? limit = null, string assetMapping = null, bool? tempLink = null, string resourceVersion = "V2")
        {
            var queryParams = "?resourceVersion="+resourceVersion+"&";
            if (filters != null) 
            {
                queryParams = queryParams + "filters=" + filters + "&";
            }
            if (startToken != null)
            {
                queryParams = queryParams + "startToken=" + startToken + "&";
            }
            if (sort != null)
            {
                queryParams = queryParams + "sort=" + sort + "&";
            }
            if (limit != null)
            {
                queryParams = queryParams + $"limit={limit}&";
            }
            if (assetMapping != null)
            {
                queryParams = queryParams + "assetMapping=" + assetMapping + "&";
            }
            if (tempLink != null)
            {
                queryParams = queryParams + $"tempLink={tempLink}&";
            }
            // Every parameter is added with a trailing "&". Trimming removes the last one; it
            // would also remove a bare "?" if no parameters remained.
            queryParams = queryParams.TrimEnd('?', '&');
            return queryParams;
        }

        #endregion
    }
}
