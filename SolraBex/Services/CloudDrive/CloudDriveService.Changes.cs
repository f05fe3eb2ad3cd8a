/*
 * Reads the drive's change feed by POSTing to the metadata "changes" endpoint, and looks up single
 * nodes by node id or local id. GetChanges builds a request from the checkpoint and options, sends
 * it through a fresh invoker from the service locator, and turns network failures, missing bodies
 * and non-success statuses into exceptions. A good response goes to ProcessGetChangesResponse,
 * which reports pages through onNext and returns the next checkpoint. When continueToEnd is set,
 * an outer loop keeps asking from each returned checkpoint until it comes back null. A failure
 * while reading the stream rewinds to a recently delivered checkpoint and tries again, up to the
 * configured retry count.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
    {
        /// <summary>
        /// Only GetChangesStreamException is caught by the retry loop, and any other exception
        /// leaves the method at once; the do-while always sends at least one request, even when
        /// continueToEnd is false.
        /// </summary>
        private async Task GetChanges(
            string checkpoint,
            bool continueToEnd,
            int? limit,
            int? chunkSize,
            int? maxNodes,
            bool? includePurged,
            Action<AmazonHttpResponse<GetChangesResponse>> onNext)
        {
            // Holds checkpoints from recently delivered pages, so a failed read can resume near
            // where it stopped instead of at the caller's starting checkpoint.
            var lastCheckpoints = new LimitList<string>(3);
            // onNext runs before the checkpoint is recorded, so a page whose handler throws is
            // never used as a resume point.
            var onNextWrapper = new Action<AmazonHttpResponse<GetChangesResponse>>(
                response =>
                    {
                        onNext(response);
                        lastCheckpoints.Add(response.Data.Checkpoint);
                    });
            do
            {
                // Attempts are numbered from 1; a successful attempt breaks out, so each page
                // request uses as many attempts as it needs, up to the setting.
                for (var i = 1; i <= _appSettings.CloudDriveServiceRetries; ++i)
                {
                    // A new invoker is made for each attempt and disposed in the finally block,
                    // whatever the outcome.
                    var client = new HttpMessageInvoker(Locator.Current.GetService<AmazonDelegatingHandler<CloudDriveHttpMessageHandler>>());

                    if (i > 1)
                    {
                        // The wait grows in a straight line up to the maximum, for example with 5
                        // retries and a 30 second maximum, attempt 2 waits 2/5*30 = 12 s and
                        // attempt 5 waits the full 30 s; the first attempt does not wait.
                        var delayPercentage = ((double)i / _appSettings.CloudDriveServiceRetries);
                        await Task.Delay(TimeSpan.FromSeconds(delayPercentage * _appSettings.CloudDriveServiceMaxBackOffInSeconds)).ConfigureAwait(false);
                    }

                    try
                    {
                        var url = await GetMetadataUrl("changes").ConfigureAwait(false);

                        // The default limit is written back into the parameter, so it also applies
                        // to every later page of the same run.
                        if (continueToEnd && !limit.HasValue)
                        {
                            limit = _appSettings.CloudDriveServiceGetChangesLimitSize;
                        }

                        // limit and includePurged are sent as strings, with includePurged
                        // lowercased to "true" or "false".
                        var getChangesRequest = new GetChangesRequest
                        {
                            checkpoint = checkpoint,
                            limit = limit?.ToString(),
                            chunkSize = chunkSize,
                            maxNodes = maxNodes,
                            includePurged = includePurged?.ToString()?.ToLowerInvariant()
                        };

                        // Null fields are left out of the JSON body, so options the caller did not
                        // set are not sent at all.
                        var settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        };

                        var httpRequest = CreateRequest(HttpMethod.Post, url, _getChangeRequestProperties);
                        httpRequest.Headers?.UserAgent.Add(new ProductInfoHeaderValue(_appInfo.HttpUserAgentName, _appInfo.Version));
                        httpRequest.Content = AddJsonObjectContent(getChangesRequest, settings);

                        HttpResponseMessage httpResponseMessage = null;
                        string? amazonRequestId = null;

                        try
                        {
                            // The metric is counted once for each attempt, before the send, so it
                            // includes attempts that fail.
                            App.AddHealthMetric(HealthMetrics.CloudDriveService.GetChanges, 1, null, LogEventLevel.Information);
                            httpResponseMessage = await client.SendAsync(httpRequest, CancellationToken.None).ConfigureAwait(false);
                            amazonRequestId = httpResponseMessage.Headers.GetValue(UploadHeaderRequestId);
                        }
                        catch (Exception e) when (e.ToTransferError() == TransferError.NetworkError)
                        {
                            // If SendAsync threw, httpResponseMessage is still null here, so the
                            // URL and method in this error come out null.
                            throw new AmazonHttpResponse<GetChangesResponse>
                            {
                                RequestUrl = httpResponseMessage?.RequestMessage?.RequestUri?.ToString(),
                                RequestMethod = httpResponseMessage?.RequestMessage?.Method?.ToString(),
                                StatusCode = Constants.LocalNoNetworkDetected,
                                Error = "Network Error",
                                ErrorType = "NETWORK_ERROR",
                                ErrorDetails = $"Network errored out on {DateTimeOffset.Now}.",
                                AmazonRequestId = amazonRequestId
                            }.ToException(e);
                        }

                        if (httpResponseMessage.Content == null)
                        {
                            // A success status with no body is reported with a local status code
                            // instead of the server's.
                            throw new AmazonHttpResponse<GetChangesResponse>
                            {
                                RequestUrl = httpResponseMessage?.RequestMessage?.RequestUri?.ToString(),
                                RequestMethod = httpResponseMessage?.RequestMessage?.Method?.ToString(),
                                StatusCode = httpResponseMessage.IsSuccessStatusCode ? Constants.LocalServerReturnedNoContent : httpResponseMessage.StatusCode,
                                Error = "Server returned no content.",
                                ErrorType = "unknown",
                                ErrorDetails = null,
                                AmazonRequestId = amazonRequestId
                            }.ToException();
                        }

                        if (!httpResponseMessage.IsSuccessStatusCode)
                        {
                            var code = httpResponseMessage.StatusCode;
                            // ErrorType follows the status class, for example 503 gives
                            // "server-side", 404 gives "client-side" and 302 gives "unknown".
                            var amazonHttpResponse = new AmazonHttpResponse<GetChangesResponse>
                            {
                                RequestUrl = httpResponseMessage?.RequestMessage?.RequestUri?.ToString(),
                                RequestMethod = httpResponseMessage?.RequestMessage?.Method?.ToString(),
                                StatusCode = code,
                                Error = "Unknown failure.",
                                ErrorType = (int)code >= 500 ? "server-side" : (int)code >= 400 ? "client-side" : "unknown"
                            };
                            // The response body, if it can be read, becomes the error details.
                            amazonHttpResponse.ErrorDetails = await httpResponseMessage.Content.TryReadAsStringAsync().ConfigureAwait(false);
                            amazonHttpResponse.ETag = httpResponseMessage.Headers?.ETag?.ToString();
                            amazonHttpResponse.AmazonRequestId = amazonRequestId;

                            throw amazonHttpResponse.ToException();
                        }

                        // The returned checkpoint replaces the current one, and a null value ends
                        // the outer loop once this attempt breaks.
                        checkpoint = await ProcessGetChangesResponse(httpResponseMessage, onNextWrapper).ConfigureAwait(false);

                        // no exceptions processing results, done.  
                        break;
                    }
                    catch (GetChangesStreamException e)
                    {
                        App.AddHealthMetric(HealthMetrics.CloudDriveDatabase.GetChangesResponseReadError, 1, null, LogEventLevel.Error);
                        
                        _logger.Warning("getChanges stream failed; retry {0} of {1}", i, _appSettings.CloudDriveServiceRetries);
                        // Resume from the oldest of the last three checkpoints delivered to
                        // onNext, so some already-reported pages may be replayed. If no page has
                        // succeeded yet, the current checkpoint is kept, so the retry starts again
                        // from the caller's checkpoint.
                        checkpoint = lastCheckpoints.FirstOrDefault() ?? checkpoint;
                        // MaximumCount is the list's capacity, not the number of checkpoints it
                        // actually holds.
                        _logger.Warning("getChanges resetting back {0} checkpoints to {1}", lastCheckpoints.MaximumCount, checkpoint);
                        _logger.Warning(e, "getChanges failed with  {0}", e.Message);
                        // Only the last attempt rethrows; earlier attempts go round the loop
                        // again, from the rewound checkpoint.
                        if (i == _appSettings.CloudDriveServiceRetries)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        client?.Dispose();
                    }
                }
            }
            while (checkpoint != null && continueToEnd);
        }

        /// <summary>
        /// Makes a single request through the shared Client, with no retry or status check of its
        /// own. How the response is read is left to TryReadAsAmazonResponseAsync.
        /// </summary>
        public async Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId(string localId)
        {
            var url = await GetMetadataUrl($"ids/node?localId={localId}").ConfigureAwait(false);
            var httpRequest = CreateRequest(HttpMethod.Get, url);

            var httpResponse = await Client.SendAsync(httpRequest).ConfigureAwait(false);
            var response = await httpResponse.TryReadAsAmazonResponseAsync<GetNodeIdForLocalIdResponse>().ConfigureAwait(false);

            return response!;
        }

        /// <summary>
        /// Asks for the node in resource version V2 and, like the local id lookup, returns whatever
        /// TryReadAsAmazonResponseAsync produces.
        /// </summary>
        public async Task<AmazonHttpResponse<Node>> GetNode(string nodeId)
        {
            var url = await GetMetadataUrl($"nodes/{nodeId}?resourceVersion=V2").ConfigureAwait(false);
            var httpRequest = CreateRequest(HttpMethod.Get, url);

            var httpResponse = await Client.SendAsync(httpRequest).ConfigureAwait(false);
            var response = await httpResponse.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);

            return response!;
        }
    }
}
