/*
 * Builds query URLs for cloud drive search and aggregation requests, streams change-feed chunks to
 * subscribers, and holds the collaborators and cached throttling limits this service uses. The
 * public GetChanges wraps a task-returning overload in an observable. That overload pushes each
 * chunk to the subscriber's OnNext, and the task's outcome then completes or faults the sequence.
 * ProcessGetChangesResponse reads an HTTP body holding consecutive JSON objects, emits each
 * successful chunk, and returns the last checkpoint from a chunk that carried nodes. Endpoint data
 * is cached with a timestamp and treated as expired after a configured age, while customer
 * settings and the inner service are resolved on first use.
 */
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
        /// <summary>
        /// One request-properties instance per service, labelling calls with the method name
        /// GetChanges.
        /// </summary>
        [NotNull]
        private readonly AmazonHttpRequestProperties _getChangeRequestProperties = new AmazonHttpRequestProperties
        {
            MethodName = "GetChanges"
        };

        /// <summary>
        /// Exposed only as IObservable through EndpointsChanging, so outside code can subscribe but
        /// cannot push values.
        /// </summary>
        [NotNull]
        private readonly Subject<GetEndpointsResponse> _endpointsChangingSubject;

        /// <summary>
        /// An initial count of one lets only a single caller hold the semaphore at a time.
        /// </summary>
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
        private readonly Serilog.ILogger _logger;

        /// <summary>
        /// Stays null until CustomerSettings first obtains a non-null value from the mutable
        /// wrapper.
        /// </summary>
        [CanBeNull]
        private ICustomerSettings _customerSettings;

        /// <summary>
        /// Compared against the configured cache age in EndpointsExpired.
        /// </summary>
        private DateTimeOffset _endpointsLastChecked;

        /// <summary>
        /// A null value here makes EndpointsExpired report true, whatever the timestamp.
        /// </summary>
        [CanBeNull]
        private AmazonHttpResponse<GetEndpointsResponse> _endpoints;

        /// <summary>
        /// Filled from the Splat locator on the first read of InternalCloudDriveService.
        /// </summary>
        [CanBeNull]
        private ICloudDriveService _internalCloudDriveService;

        /// <summary>
        /// Composite format strings whose single placeholder is filled with one value.
        /// </summary>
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

        /// <summary>
        /// The three throttling getters are built in the constructor around CacheHelper.CacheValue
        /// with a ten-second TimeSpan.
        /// </summary>
        [NotNull]
        private readonly Func<long> _getMaxDownloadBytesPerSecond;

        [NotNull]
        private readonly Func<long> _getMaxUploadBytesPerSecond;

        [NotNull]
        private readonly Func<int> _getMaxSleepTimeInMilliseconds;

        /// <summary>
        /// Always sends searchContext, resourceVersion V2, a yearly time grouping and a contentDate
        /// sort in the requested order, then adds the optional parts and resolves the relative path
        /// through GetMetadataUrl.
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
                // The caller's filter goes inside parentheses and is ANDed with a media-type
                // clause, so filter "x" becomes all:(x) AND type:(PHOTOS OR VIDEOS).
                queryNameValues.Add("filters", $"all:({filter}) AND type:(PHOTOS OR VIDEOS)");
            }

            if (limit != null)
            {
                // Only null is skipped, so a limit of 0 is still sent as limit=0.
                queryNameValues.Add("limit", limit.Value.ToString());
            }

            return await GetMetadataUrl($"search?{queryNameValues.ToUrlEncodedQuery()}").ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the search/aggregation query from the category and context, plus groupBy only for
        /// the Time category and an optional limit.
        /// </summary>
        private async Task<string> CreateAggregationUrl([NotNull] AggregationCategory category, [NotNull] AggregationContext aggregationContext, uint? limit = null, AggregationGroupBy groupBy = AggregationGroupBy.None)
        {
            var queryNameValues = new NameValueCollection
            {
                {"category", category.GetQueryValueString()},
                {"aggregationContext", aggregationContext.GetQueryValueString()},
            };

            // For every category other than Time, the groupBy argument is ignored even when one is
            // given.
            if (category == AggregationCategory.Time)
            {
                if (groupBy == AggregationGroupBy.None)
                {
                    // Fails before any URL is built or request is sent, using a BadRequest-shaped
                    // response exception.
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

            return await GetMetadataUrl($"search/aggregation?{queryNameValues.ToUrlEncodedQuery()}").ConfigureAwait(false);
        }

        /// <summary>
        /// Logs through the static App.Logger rather than the injected logger, then throws an
        /// AmazonHttpResponseException whose response has status BadRequest and the message as
        /// error details.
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
        /// Observable.Create runs the lambda once per subscription, so each subscriber starts its
        /// own change-feed request. Note that the arguments are passed to the inner overload in a
        /// different order.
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
            return Observable.Create<AmazonHttpResponse<GetChangesResponse>>(obs => GetChanges(checkpoint, continueToEnd, limit, chunkSize, maxNodes, includePurged, obs.OnNext)
                .ContinueWith(t =>
                {
                    // GetBaseException unwraps the task's AggregateException so subscribers see
                    // the underlying error. A cancelled task has no Exception, so it ends the
                    // sequence with OnCompleted.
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
        /// Emits each successful chunk through onNext and returns the checkpoint to resume from, or
        /// null if no chunk carried nodes.
        /// </summary>
        private async Task<string?> ProcessGetChangesResponse(HttpResponseMessage response, Action<AmazonHttpResponse<GetChangesResponse>> onNext)
        {
            // Advances only when a chunk contains nodes.
            var nextStreamingCheckpoint = (string?) null;
            try
            {
                // The stream is wrapped in a buffer sized by the
                // CloudDriveServiceDownloadNetworkBuffer setting.
                using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var bufferedStream = new BufferedStream(responseStream, _appSettings.CloudDriveServiceDownloadNetworkBuffer))
                using (var getChangesStreamReader = new GetChangesStreamReader(bufferedStream))
                {
                    // Each outer pass gets a JSON reader for the next object. The inner loop skips
                    // tokens up to the first StartObject, deserializes that object, and breaks
                    // back out, so one chunk is handled per pass.
                    while (!getChangesStreamReader.EndOfStream)
                    {
                        var reader = getChangesStreamReader.GetJsonTextReader();
                        var serializer = new JsonSerializer();
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                var responseJsonObject = serializer.Deserialize<GetChangesResponse>(reader);

                                // A missing or unsuccessful chunk stops the stream. The status
                                // code comes from the chunk, or from Constants.LocalHttpFailure
                                // when the chunk is null.
                                if (responseJsonObject == null || !responseJsonObject.IsSuccessStatusCode)
                                {
                                    throw new AmazonHttpResponse<GetChangesResponse>
                                    {
                                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                                        StatusCode = (HttpStatusCode?)responseJsonObject?.StatusCode ?? Constants.LocalHttpFailure,
                                        Error = "Unknown error occured",
                                        ErrorType = "unknown"
                                    }.ToException();
                                }

                                // The end marker itself is not emitted. The checkpoint gathered so
                                // far is returned.
                                if (responseJsonObject.End)
                                {
                                    return nextStreamingCheckpoint;
                                }

                                // Empty chunks are still emitted but leave the checkpoint
                                // unchanged. For example, chunks with nodes at cp1, then none at
                                // cp2, then the end marker, return cp1.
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
                                onNext(amazonHttpResponse);
                                break;
                            }
                        }
                    }
                }
            }
            catch (AmazonHttpResponseException)
            {
                // Response errors built above pass through unchanged rather than being wrapped.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as I/O or JSON parsing, becomes a
                // GetChangesStreamException that keeps the original as its inner exception.
                throw new GetChangesStreamException(ex.Message, ex);
            }

            // Reached when the stream runs out without an end marker. The last checkpoint is still
            // returned.
            return nextStreamingCheckpoint;
        }

        public CloudDriveService(IHttpClient client, [NotNull] IHttpClient redirectedDownloadClient,
            [NotNull] IHttpClient fileTransferClient,
            [NotNull] IAppSettings appSettings,
            [NotNull] IAppInfo appInfo,
            [NotNull] Mutable<ICustomerSettings> customerSettings,
            [NotNull] IDomainProvider domainProvider,
            [NotNull] ILocalization localization,
            [NotNull] Serilog.ILogger logger)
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
            // Takes the larger of the customer and app limits in kilobytes per second and converts
            // to bytes using a long multiply. For example, customer 500 and app 200 give 500 *
            // 1024 = 512000. It reads CustomerSettings, so the settings are resolved on first
            // evaluation.
            _getMaxDownloadBytesPerSecond = CacheHelper.CacheValue(() => Math.Max(
                    CustomerSettings.DownloadTransferKiloBytesPerSecond,
                    _appSettings.NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond) * 1024L,
                TimeSpan.FromSeconds(10));
            _getMaxUploadBytesPerSecond = CacheHelper.CacheValue(() => Math.Max(CustomerSettings.UploadTransferKiloBytesPerSecond,
                    _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond) * 1024L,
                TimeSpan.FromSeconds(10));
            // Converts the configured seconds to milliseconds, so 5 becomes 5000.
            _getMaxSleepTimeInMilliseconds = CacheHelper.CacheValue(() => _appSettings.NetworkThrottlingMaxSleepTimeInSeconds * 1000, TimeSpan.FromSeconds(10));
        }

        private ICustomerSettings CustomerSettings
        {
            // If TryInvoke yields null, the field stays null and the lookup is retried on the next
            // read.
            get { return _customerSettings = _customerSettings ?? _customerSettingsMutable.TryInvoke(); }
        }

        private ICloudDriveService InternalCloudDriveService
        {
            // Resolved through Splat's Locator.Current. A null result is not cached, so the next
            // read asks the locator again.
            get { return _internalCloudDriveService = _internalCloudDriveService ?? Locator.Current.GetService<ICloudDriveService>(); }
        }

        public bool EndpointsExpired
        {
            // For example, with a cache age of 300 seconds and a last check 301 seconds before
            // TimestampHelper.UtcNow, the endpoints count as expired.
            get { return _endpoints == null || TimestampHelper.UtcNow() - _endpointsLastChecked > TimeSpan.FromSeconds(_appSettings.CloudDriveEndpointsCacheAgeInSeconds); }
        }

        public IObservable<GetEndpointsResponse> EndpointsChanging
        {
            get { return _endpointsChangingSubject; }
        }
    }
}
