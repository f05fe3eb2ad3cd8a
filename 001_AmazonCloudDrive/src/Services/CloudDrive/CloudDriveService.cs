using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Serilog;
using Splat;
using AggregationCategory = Amazon.CloudDrive.Services.CloudDrive.Model.AggregationCategory;
using AggregationGroupBy = Amazon.CloudDrive.Services.CloudDrive.Model.AggregationGroupBy;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
    {
        [NotNull]
        private readonly AmazonHttpRequestProperties _getChangeRequestProperties = new AmazonHttpRequestProperties
        {
            MethodName = "GetChanges"
        };

        [NotNull]
        private readonly Subject<GetEndpointsResponse> _endpointsChangingSubject;

        [NotNull]
        private readonly SemaphoreSlim _endpointsUpdating = new SemaphoreSlim(1);

        [NotNull]
        private readonly IAppSettings _appSettings;

        [NotNull]
        private readonly IAppInfo _appInfo;

        [NotNull]
        private readonly Mutable<ICustomerSettings> _customerSettingsMutable;

        [NotNull]
        private readonly IDomainProvider _domainProvider;

        [NotNull]
        private readonly ILocalization _localization;

        [NotNull]
        private readonly ILogger _logger;

        [CanBeNull]
        private ICustomerSettings _customerSettings;

        private DateTimeOffset _endpointsLastChecked;

        [CanBeNull]
        private AmazonHttpResponse<GetEndpointsResponse> _endpoints;

        [CanBeNull]
        private ICloudDriveService _internalCloudDriveService;

        [NotNull]
        private static readonly string DownloadMicroServicePath = "v2/download/signed/{0}";
        [NotNull]
        private static readonly string DownloadServicePath = "nodes/{0}/content";

        [NotNull]
        private static readonly string UploadHeaderMD5 = "x-amzn-file-md5";

        [NotNull]
        private static readonly string UploadHeaderRequestId = "x-amzn-RequestId";

        [NotNull]
        private static readonly string UploadHeaderTraceId = "x-amzn-Trace-Id";

        [NotNull]
        private readonly IHttpClient _redirectedDownloadClient;

        [NotNull]
        private readonly IHttpClient _fileTransferClient;

        [NotNull]
        private readonly Func<long> _getMaxDownloadBytesPerSecond;

        [NotNull]
        private readonly Func<long> _getMaxUploadBytesPerSecond;

        [NotNull]
        private readonly Func<int> _getMaxSleepTimeInMilliseconds;

        /// <summary>
        /// Fails if the body cannot be read as JSON. It also fails when the parsed body reports a
        /// failing status, in which case the error, its type and the content headers are attached
        /// to the exception.
        /// </summary>
        public async Task<AmazonHttpResponse<AggregationResponse>> GetAggregation(
            AggregationCategory category,
            AggregationContext aggregationContext,
            uint? limit = null,
            AggregationGroupBy groupBy = AggregationGroupBy.None)
        {
            var inputUrl = await CreateAggregationUrl(category, aggregationContext, limit, groupBy).ConfigureAwait(false);
            var inputRequest = new HttpRequestMessage(HttpMethod.Get, inputUrl);

            var httpResponse = await Client.Send(inputRequest).ConfigureAwait(false);
            var content = httpResponse.Content;
            // The body's own status is used rather than the transport status. A missing or
            // unparsable body becomes an exception built from the HTTP response.
            var aggregationResponse = await content.ReadAsJsonAsync<AggregationResponse>().ConfigureAwait(false) ?? throw httpResponse.ToException();

            if (!aggregationResponse.IsSuccessStatusCode)
            {
                throw httpResponse.ToException(aggregationResponse.Error, aggregationResponse.ErrorType, content.Headers.ToDictionary(h => h.Key, h => h.Value));
            }
            var result = new AmazonHttpResponse<AggregationResponse>
            {
                RequestUrl = inputRequest.RequestUri?.ToString(),
                RequestMethod = inputRequest.Method.ToString(),
                StatusCode = (HttpStatusCode) aggregationResponse.StatusCode,
                Data = aggregationResponse
            };
            return result;
        }

        public async Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(
            SearchContext searchContext,
            string? filter = null,
            SortOrder sortOrder = SortOrder.Descending,
            uint? limit = null)
        {
            var inputUrl = await CreateSearchKeyUrl(searchContext, filter!, sortOrder, limit).ConfigureAwait(false);
            var inputRequest = new HttpRequestMessage(HttpMethod.Get, inputUrl);

            var httpResponse = await Client.Send(inputRequest).ConfigureAwait(false);
            var content = httpResponse.Content;
            var response = await content.ReadAsJsonAsync<SearchKeyResponse>().ConfigureAwait(false) ?? throw httpResponse.ToException();

            if (!response.IsSuccessStatusCode)
            {
                throw httpResponse.ToException(response.Error, response.ErrorType, content.Headers.ToDictionary(h => h.Key, h => h.Value));
            }
            var result = new AmazonHttpResponse<SearchKeyResponse>
            {
                RequestUrl = inputRequest.RequestUri?.ToString(),
                RequestMethod = inputRequest.Method.ToString(),
                StatusCode = (HttpStatusCode) response.StatusCode,
                Data = response!
            };
            return result;
        }

        /// <summary>
        /// Builds the search URL. Resource version and year grouping are always sent, and results
        /// are always sorted by content date. When a filter is given, it is combined with a
        /// restriction to photos and videos, for example "all:(beach) AND type:(PHOTOS OR VIDEOS)".
        /// </summary>
        private async Task<string> CreateSearchKeyUrl([NotNull] SearchContext searchContext, string? filter, SortOrder sortOrder, uint? limit)
        {
            var queryNameValues = new NameValueCollection
            {
                {"searchContext", searchContext.GetQueryValueString()},
                {"resourceVersion", "V2"},
                {"groupByForTime", AggregationGroupBy.Year.GetQueryValueString()},
                {"sort", $"['contentProperties.contentDate {sortOrder.GetQueryValueString()}']"},
            };

            if (filter != null)
            {
                queryNameValues.Add("filters", $"all:({filter}) AND type:(PHOTOS OR VIDEOS)");
            }

            if (limit != null)
            {
                queryNameValues.Add("limit", limit.Value.ToString());
            }

            var url = await GetMetadataUrl($"search?{queryNameValues.ToUrlEncodedQuery()}").ConfigureAwait(false);
            return url;
        }

        /// <summary>
        /// Builds the aggregation query URL. The Time category requires a groupBy value and throws
        /// a BadRequest response exception when it is None. Other categories ignore groupBy.
        /// </summary>
        private async Task<string> CreateAggregationUrl([NotNull] AggregationCategory category, [NotNull] AggregationContext aggregationContext, uint? limit = null, AggregationGroupBy groupBy = AggregationGroupBy.None)
        {
            var queryNameValues = new NameValueCollection
            {
                {"category", category.GetQueryValueString()},
                {"aggregationContext", aggregationContext.GetQueryValueString()},
            };

            if (category == AggregationCategory.Time)
            {
                if (groupBy == AggregationGroupBy.None)
                {
                    ThrowResponseException("Aggregation for category time requires a groupBy param");
                }
                else
                {
                    queryNameValues.Add("groupBy", groupBy.GetQueryValueString());
                }
            }

            if (limit != null)
            {
                queryNameValues.Add("limit", limit.Value.ToString());
            }

            var url = await GetMetadataUrl($"search/aggregation?{queryNameValues.ToUrlEncodedQuery()}").ConfigureAwait(false);
            return url;
        }

        /// <summary>
        /// Logs the message, then throws it as a 400 response so callers see it the same way as a
        /// server rejection.
        /// </summary>
        private void ThrowResponseException(string message)
        {
            App.Logger.Error(message);
            var errorResponse = new AmazonHttpResponse
            {
                StatusCode = HttpStatusCode.BadRequest,
                ErrorDetails = message
            };

            throw new AmazonHttpResponseException(errorResponse);
        }

        /// <summary>
        /// Optional thumbnail options are attached as request properties rather than query
        /// parameters, and only the ones that are non-null. The response content is wrapped in a
        /// stream without checking the status, so callers must check StatusCode before reading.
        /// </summary>
        [CanBeNull]
        public async Task<AmazonHttpResponse<ObservableStream>> DownloadThumbnail(
            [NotNull] string nodeId,
            string? ownerId = null,
            [CanBeNull] string? viewBox = null,
            [CanBeNull] string? fit = null,
            [CanBeNull] string? cropOffset = null,
            [CanBeNull] string? cropSize = null,
            int? quality = null)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }

            var url = await GetMetadataUrl($"nodes/{nodeId}/thumbnail").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            if (cropOffset != null)
            {
                request.Properties.Add("cropOffset", cropOffset);
            }

            if (cropSize != null)
            {
                request.Properties.Add("cropSize", cropSize);
            }

            if (fit != null)
            {
                request.Properties.Add("fit", fit);
            }

            if (quality != null)
            {
                request.Properties.Add("quality", quality.ToString());
            }

            if (viewBox != null)
            {
                request.Properties.Add("viewBox", viewBox);
            }

            if (ownerId != null)
            {
                request.Properties.Add("owner", ownerId);
            }

            var response = await Client.Send(request).ConfigureAwait(false);
            var result = new AmazonHttpResponse<ObservableStream>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = new ObservableStream(response.Content!)
            };

            return result;
        }

        public async Task<AmazonHttpResponse> SetupAccount()
        {
            var url = await GetAccountUrl("setup").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            var response = await Client.Send(request).ConfigureAwait(false);

            var result = new AmazonHttpResponse
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode
            };

            return result;
        }

        public async Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo()
        {
            var url = await GetAccountUrl("getAccountInfo").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await Client.Send<GetAccountInfoResponse>(request).ConfigureAwait(false);

            var result = new AmazonHttpResponse<GetAccountInfoResponse>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }

        public async Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences()
        {
            var url = await GetMetadataUrl($"account/preferences").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await Client.Send<GetPreferencesResponse>(request).ConfigureAwait(false);

            var result = new AmazonHttpResponse<GetPreferencesResponse>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }

        /// <summary>
        /// The bool is formatted by its default ToString, so the query carries "True" or "False".
        /// </summary>
        public async Task<AmazonHttpResponse<GetQuotaResponse>> GetQuota(bool includeFamilyBenefit = true)
        {
            var url = await GetMetadataUrl($"account/quota?includeFamilyBenefit={includeFamilyBenefit}").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await Client.Send<GetQuotaResponse>(request).ConfigureAwait(false);

            var result = new AmazonHttpResponse<GetQuotaResponse>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }

        public async Task<AmazonHttpResponse<GetUsageResponse>> GetUsage()
        {
            var url = await GetMetadataUrl($"account/usage").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await Client.Send<GetUsageResponse>(request).ConfigureAwait(false);

            var result = new AmazonHttpResponse<GetUsageResponse>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }

        public async Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource([NotNull] SetupSourceRequest requestObj)
        {
            if (requestObj == null)
            {
                throw new ArgumentNullException(nameof(requestObj), "[NullGuard] requestObj is null.");
            }

            var url = await GetAccountUrl("setup/source").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var requestBson = new RequestBson<SetupSourceRequest>(requestObj);
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = await requestBson.GetHttpContent().ConfigureAwait(false)
            };

            var response = await Client.Send<SetupSourceResponse>(requestMessage).ConfigureAwait(false);
            var result = new AmazonHttpResponse<SetupSourceResponse>
            {
                RequestUrl = url,
                RequestMethod = requestMessage.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }

        /// <summary>
        /// Account URLs are built on the metadata endpoint. If endpoints are unavailable, the base
        /// is empty and a relative path such as "/account/setup" results.
        /// </summary>
        public async Task<string?> GetAccountUrl(string? path = null)
        {
            var endpoints = await GetEndpoints().ConfigureAwait(false);
            var baseUrl = endpoints?.Data?.Metadata ?? string.Empty;
            var requestUrl = string.IsNullOrEmpty(path)
                ? $"{baseUrl}/account"
                : $"{baseUrl}/account/{path}";

            return requestUrl;
        }

        public async Task<AmazonHttpResponse<GetSubscriptionsResponse>> GetSubscriptions()
        {
            var url = await GetAccountUrl("subscriptions").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            var response = await Client.Send<GetSubscriptionsResponse>(request).ConfigureAwait(false);
            var result = new AmazonHttpResponse<GetSubscriptionsResponse>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data
            };
            return result;
        }

        /// <summary>
        /// Wraps the paged change feed as a cold observable. Each subscription starts a new run
        /// from the given checkpoint. Pages are pushed to OnNext as they arrive. The base exception
        /// of a failed task is surfaced through OnError, and a finished run signals OnCompleted.
        /// </summary>
        public IObservable<AmazonHttpResponse<GetChangesResponse>> GetChanges(
            string? checkpoint = null,
            int? limit = null,
            int? chunkSize = null,
            int? maxNodes = null,
            bool? includePurged = null,
            bool continueToEnd = true
            )
        {
            return Observable.Create<AmazonHttpResponse<GetChangesResponse>>(obs => GetChanges(obs.OnNext, checkpoint, limit, chunkSize, maxNodes, includePurged, continueToEnd)
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        obs.OnError(t.Exception.GetBaseException());
                    }
                    else
                    {
                        obs.OnCompleted();
                    }
                })) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IObservable`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetChangesResponse>> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetChanges(System.String,System.Nullable`1<System.Int32>,System.Nullable`1<System.Int32>,System.Nullable`1<System.Int32>,System.Nullable`1<System.Boolean>,System.Boolean)' is null.");
        }

        /// <summary>
        /// Pages through the change feed. Each request sends the checkpoint returned by the
        /// previous one. The loop stops when a response yields no checkpoint, or after one request
        /// when continueToEnd is false. If limit is null, the app setting is used as the node
        /// limit.
        /// </summary>
        private async Task GetChanges(
            [NotNull] Action<AmazonHttpResponse<GetChangesResponse>> onNext,
            string? checkpoint = null,
            int? limit = null,
            int? chunkSize = null,
            int? maxNodes = null,
            bool? includePurged = null,
            bool continueToEnd = true
            )
        {
            var hasNextStreamingCheckpoint = false;
            var currentCheckpoint = checkpoint;
            try
            {
                do
                {
                    var url = await GetMetadataUrl("changes").ConfigureAwait(false) ?? throw new InvalidOperationException();
                    var requestObj = new
                    {
                        checkpoint = currentCheckpoint,
                        nodeLimit = limit ?? _appSettings.CloudDriveMetadataRequestLimit,
                        streamResponse = true,
                        includePurged = includePurged ?? false
                    };
                    // Reset before each request, so a request that throws cannot leave the loop
                    // thinking another page exists.
                    hasNextStreamingCheckpoint = false;

                    var requestBson = new RequestBson<dynamic>(requestObj);
                    using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = await requestBson.GetHttpContent().ConfigureAwait(false)
                    })
                    {
                        // Tags the request with the "GetChanges" method name. The properties
                        // object is shared across all calls on this instance.
                        _getChangeRequestProperties.AddProperties(null, requestMessage);
                        using (var response = await Client.SendToStream(
                            requestMessage,
                            chunkSize ?? (int)_appSettings.MetadataServiceStreamBufferSize).ConfigureAwait(false))
                        {
                            currentCheckpoint = await ProcessGetChangesResponse(response, onNext).ConfigureAwait(false);
                            // A blank or whitespace checkpoint counts as the end of the feed.
                            hasNextStreamingCheckpoint = !string.IsNullOrWhiteSpace(currentCheckpoint);
                        }
                    }
                } while (hasNextStreamingCheckpoint && continueToEnd);
            }
            catch (AmazonHttpResponseException)
            {
                throw;
            }
            catch (StreamTimeoutException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GetChangesStreamException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads one streamed changes response and returns the checkpoint to resume from. Returns
        /// null when no object with nodes arrived before the end marker or the stream ended. Each
        /// checkpoint is taken only from objects that carry nodes, so an empty page never moves the
        /// checkpoint forward.
        /// </summary>
        private async Task<string?> ProcessGetChangesResponse(HttpResponseMessage response, Action<AmazonHttpResponse<GetChangesResponse>> onNext)
        {
            var nextStreamingCheckpoint = (string?) null;
            try
            {
                using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var bufferedStream = new BufferedStream(responseStream, _appSettings.CloudDriveServiceDownloadNetworkBuffer))
                using (var getChangesStreamReader = new GetChangesStreamReader(bufferedStream))
                {
                    // The stream holds several JSON objects one after another. Each pass of the
                    // outer loop gets a fresh reader for the next object, and the break below
                    // stops after the first complete object so the next pass starts cleanly.
                    while (!getChangesStreamReader.EndOfStream)
                    {
                        var reader = getChangesStreamReader.GetJsonTextReader();
                        var serializer = new JsonSerializer();
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                var responseJsonObject = serializer.Deserialize<GetChangesResponse>(reader);

                                // A null object or one with a failing status stops the whole feed.
                                // When no status was parsed, the request fails with status code
                                // 700. That value lies outside the standard HTTP range, so callers
                                // can tell it apart from a real server reply.
                                if (responseJsonObject == null || !responseJsonObject.IsSuccessStatusCode)
                                {
                                    throw new AmazonHttpResponse<GetChangesResponse>
                                    {
                                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                                        StatusCode = (HttpStatusCode?)responseJsonObject?.StatusCode ?? (HttpStatusCode)700,
                                        Error = "Unknown error occured",
                                        ErrorType = "unknown"
                                    }.ToException();
                                }

                                // The end marker ends this response. The checkpoint returned is
                                // the last one seen on an object with nodes, not one carried by
                                // the marker itself.
                                if (responseJsonObject.End)
                                {
                                    return nextStreamingCheckpoint;
                                }

                                // Only objects that contain nodes advance the checkpoint. An
                                // object with no nodes is still passed to onNext.
                                if (responseJsonObject?.Nodes?.Any() == true)
                                {
                                    nextStreamingCheckpoint = responseJsonObject?.Checkpoint;
                                }

                                var amazonHttpResponse = new AmazonHttpResponse<GetChangesResponse>
                                {
                                    RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                                    RequestMethod = response?.RequestMessage?.Method?.ToString(),
                                    StatusCode = (HttpStatusCode)responseJsonObject.StatusCode,
                                    Data = responseJsonObject
                                };
                                // Subscribers receive each object as soon as it is parsed, before
                                // the rest of the stream is read. A later error therefore comes
                                // after some items have already been delivered.
                                onNext(amazonHttpResponse);
                                break;
                            }
                        }
                    }
                }
            }
            catch (AmazonHttpResponseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GetChangesStreamException(ex.Message, ex);
            }

            return nextStreamingCheckpoint;
        }

        public CloudDriveService(IHttpClient client, [NotNull] IHttpClient redirectedDownloadClient,
            [NotNull] IHttpClient fileTransferClient,
            [NotNull] IAppSettings appSettings,
            [NotNull] IAppInfo appInfo,
            [NotNull] Mutable<ICustomerSettings> customerSettings,
            [NotNull] IDomainProvider domainProvider,
            [NotNull] ILocalization localization,
            [NotNull] ILogger logger)
            : base(client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client), "[NullGuard] client is null.");
            }
            if (redirectedDownloadClient == null)
            {
                throw new ArgumentNullException(nameof(redirectedDownloadClient), "[NullGuard] redirectedDownloadClient is null.");
            }
            if (fileTransferClient == null)
            {
                throw new ArgumentNullException(nameof(fileTransferClient), "[NullGuard] fileTransferClient is null.");
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            }
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo), "[NullGuard] appInfo is null.");
            }
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            }
            if (domainProvider == null)
            {
                throw new ArgumentNullException(nameof(domainProvider), "[NullGuard] domainProvider is null.");
            }
            if (localization == null)
            {
                throw new ArgumentNullException(nameof(localization), "[NullGuard] localization is null.");
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }
            _redirectedDownloadClient = redirectedDownloadClient;
            _fileTransferClient = fileTransferClient;
            _appSettings = appSettings;
            _appInfo = appInfo;
            _customerSettingsMutable = customerSettings;
            _domainProvider = domainProvider;
            _localization = localization;
            _logger = logger;
            _endpointsChangingSubject = new Subject<GetEndpointsResponse>();
            // The effective cap is the larger of the customer setting and the app setting,
            // converted to bytes. For example, 500 KB/s becomes 512000 bytes per second. The value
            // is recomputed at most every 10 seconds so setting changes take effect without
            // rebuilding the service.
            _getMaxDownloadBytesPerSecond = CacheHelper.CacheValue(() => Math.Max(
                    CustomerSettings.DownloadTransferKiloBytesPerSecond,
                    _appSettings.NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond) * 1024,
                TimeSpan.FromSeconds(10));
            _getMaxUploadBytesPerSecond = CacheHelper.CacheValue(() => Math.Max(CustomerSettings.UploadTransferKiloBytesPerSecond,
                    _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond) * 1024,
                TimeSpan.FromSeconds(10));
            // Seconds are converted to milliseconds, so 3 becomes 3000. The value is cached for 10
            // seconds like the rate caps.
            _getMaxSleepTimeInMilliseconds = CacheHelper.CacheValue(() => _appSettings.NetworkThrottlingMaxSleepTimeInSeconds * 1000, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Resolved lazily on first use and then kept. A null result is retried on the next access.
        /// </summary>
        private ICustomerSettings CustomerSettings
        {
            get { return _customerSettings = _customerSettings ?? _customerSettingsMutable.TryInvoke(); }
        }

        /// <summary>
        /// Resolved lazily from the service locator, so the registration only has to exist by the
        /// time of first use.
        /// </summary>
        private ICloudDriveService InternalCloudDriveService
        {
            get { return _internalCloudDriveService = _internalCloudDriveService ?? Locator.Current.GetService<ICloudDriveService>(); }
        }

        public async Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId(
            [NotNull] string localId)
        {
            if (localId == null)
            {
                throw new ArgumentNullException(nameof(localId), "[NullGuard] localId is null.");
            }

            // Relative URL with no metadata base, so the client's own base address decides the
            // target.
            var url = $"/{localId}/id";

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await Client.Send(request).ConfigureAwait(false);
            var content = await response.ToAmazonHttpResponse<GetNodeIdForLocalIdResponse>(request).ConfigureAwait(false);
            return content;
        }

        public async Task<AmazonHttpResponse<Node>> GetNode([NotNull] string  nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }

            var url = $"/{nodeId}";

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await Client.Send(request).ConfigureAwait(false);
            var content = await response.ToAmazonHttpResponse<Node>(request).ConfigureAwait(false);
            return content;
        }

        /// <summary>
        /// True when endpoints have never been loaded or when the last check is older than the
        /// configured cache age.
        /// </summary>
        public bool EndpointsExpired
        {
            get { return _endpoints == null || TimestampHelper.UtcNow() - _endpointsLastChecked > TimeSpan.FromSeconds(_appSettings.CloudDriveEndpointsCacheAgeInSeconds); }
        }

        public IObservable<GetEndpointsResponse> EndpointsChanging
        {
            get { return _endpointsChangingSubject; }
        }

        public async Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(string id, CloudDriveIdType resumeIdType)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id), "[NullGuard] id is null.");
            }

            var url = await GetMetadataUrl($"nodes/{id}/resume?idType={resumeIdType}").ConfigureAwait(false) ?? throw new InvalidOperationException();
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            var response = await Client.Send<GetNodeResumeResponse>(request).ConfigureAwait(false);
            var result = new AmazonHttpResponse<GetNodeResumeResponse>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }

        public async Task<AmazonHttpResponse> DeleteNode(string nodeId, bool recurse = false)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }

            // The flag is lowercased to "true" or "false", since bool.ToString gives "True" or
            // "False". The path is relative and is not prefixed with the metadata endpoint.
            var url = $"nodes/{nodeId}?recurse={recurse.ToString().ToLower()}";
            var request = new HttpRequestMessage(HttpMethod.Delete, url);

            var response = await Client.Send(request).ConfigureAwait(false);
            var result = new AmazonHttpResponse
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode
            };
            return result;
        }

        public async Task<AmazonHttpResponse<Node>> PatchNode(string nodeId, INodeChange nodeChanges)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if (nodeChanges == null)
            {
                throw new ArgumentNullException(nameof(nodeChanges), "[NullGuard] nodeChanges is null.");
            }

            var url = await GetMetadataUrl($"nodes/{nodeId}").ConfigureAwait(false) ?? throw new InvalidOperationException();
            // Patches are sent as JSON, while setup and change requests are sent as BSON.
            var content = new RequestJson<INodeChange>(nodeChanges);
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), url)
            {
                Content = content.GetHttpContent()
            };

            var response = await Client.Send<Node>(request).ConfigureAwait(false);
            var result = new AmazonHttpResponse<Node>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!,
            };
            return result;
        }

        public async Task<AmazonHttpResponse<Node>> MoveNode(string nodeId, string fromParentId, string toParentId, CloudDriveConflictResolution conflictResolutionType)
        {

            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if (fromParentId == null)
            {
                throw new ArgumentNullException(nameof(fromParentId), "[NullGuard] fromParentId is null.");
            }
            if (toParentId == null)
            {
                throw new ArgumentNullException(nameof(toParentId), "[NullGuard] toParentId is null.");
            }

            // The conflict resolution is sent by its enum name. The IDs are inserted without
            // escaping, so they must already be safe for use in a URL.
            var url = $"nodes/{nodeId}/move?fromParent={fromParentId}&toParent={toParentId}&conflictResolution={conflictResolutionType.ToString()}";
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            var response = await Client.Send<Node>(request).ConfigureAwait(false);
            var result = new AmazonHttpResponse<Node>
            {
                RequestUrl = url,
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                Data = response.Data!
            };
            return result;
        }
    }
}
