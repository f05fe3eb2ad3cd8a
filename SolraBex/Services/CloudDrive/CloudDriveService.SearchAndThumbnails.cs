/*
 * Sends GET requests to cloud drive endpoints for aggregations, search keys and thumbnails, and
 * converts each reply into an AmazonHttpResponse. The aggregation and search calls build a URL,
 * create a request, send it through the shared Client and parse the typed response. Once the
 * request exists, a finally block records a health metric whether the send succeeds or throws.
 * Thumbnail download builds a query string from optional arguments and returns the body wrapped in
 * an ObservableStream. DownloadStream counts bytes read so it can report a position over
 * non-seekable bodies, and the throttle helpers turn settings into bytes and milliseconds.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Autofac;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ReactiveUI;
using Splat;
using Serilog.Events;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive
{
	public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
	{
        public async Task<AmazonHttpResponse<AggregationResponse>> GetAggregation(
            AggregationCategory category,
            AggregationContext aggregationContext,
            uint? limit,
            AggregationGroupBy groupBy)
        {
            // The URL is awaited before the request is built, so by the time the finally block
            // runs, req and its RequestUri always exist.
            var url = await CreateAggregationUrl(category, aggregationContext, limit, groupBy).ConfigureAwait(false);
            var req = CreateRequest(HttpMethod.Get, url);
            try
            {
                var res = await Client.SendAsync(req).ConfigureAwait(false);
                return await res.TryReadAsAmazonResponseAsync<AggregationResponse>().ConfigureAwait(false);
            }
            finally
            {
                // Runs in finally, so one metric is counted per call even when SendAsync or
                // parsing throws; the detail reads like "GET: /some/path?x=1".
                App.AddHealthMetricWithPivot(
                    HealthMetrics.CloudDriveService.Aggregation,
                    _localization.RegionPivot,
                    1,
                    string.Format("{0}: {1}", req.Method, req.RequestUri.PathAndQuery),
                    LogEventLevel.Information);
            }
        }

        /// <summary>
        /// Wraps a response body, adding a byte count for Position and an optional caller-supplied
        /// Length.
        /// </summary>
        class DownloadStream : DelegatingStream
        {
            /// <summary>
            /// Stays null until SetLength is called; while null, Length and CanSeek defer to the
            /// inner stream.
            /// </summary>
            long? _length;
            /// <summary>
            /// Running total of bytes returned by Read, used as Position when the inner stream
            /// cannot seek.
            /// </summary>
            long _position;
            HttpResponseMessage _response;
            /// <summary>
            /// When true, disposing this stream also disposes _response, tying the HTTP response
            /// lifetime to the stream.
            /// </summary>
            bool _disposeResponse;

            public DownloadStream(Stream innerStream, HttpResponseMessage response, bool disposeResponse = true)
                : base(innerStream, true)
            {
                _length = null;
                _response = response;
                _disposeResponse = disposeResponse;
            }

            protected override void Dispose(bool disposing)
            {
                // The response is released only on explicit disposal, not on the finalizer path.
                if (disposing)
                {
                    if (_disposeResponse)
                    {
                        _response?.Dispose();
                    }
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Accepting null lets a caller clear a known length, so Length and CanSeek fall back
            /// to the inner stream again.
            /// </summary>
            public void SetLength(long? value)
            {
                _length = value;
            }

            /// <summary>
            /// Only records the reported length; the inner stream is not resized.
            /// </summary>
            public override void SetLength(long value)
            {
                _length = value;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }
                // Reads of 4096, 4096 and 100 bytes leave _position at 8292; a 0 at end of stream
                // leaves it unchanged.
                var result = base.Read(buffer, offset, count);
                _position += result;
                return result;
            }
            /// <summary>
            /// Reports seekable once a length is set, even over a non-seekable inner stream.
            /// </summary>
            public override bool CanSeek => _length.HasValue || base.CanSeek;
            public override long Length => _length ?? base.Length;
            public override long Position
            {
                // For a non-seekable inner stream, the counted bytes stand in for the position.
                get => !base.CanSeek ? _position : base.Position;
                // The chained assignment sets the inner position first, then copies the same value
                // into the counter.
                set => _position = base.Position = value;
            }
        }

        public async Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(
            SearchContext searchContext,
            string filter,
            SortOrder sortOrder,
            uint? limit = null)
        {
            var url = await CreateSearchKeyUrl(searchContext, filter, sortOrder, 1).ConfigureAwait(false);
            var req = CreateRequest(HttpMethod.Get, url);
            try
            {
                var res = await Client.SendAsync(req).ConfigureAwait(false);
                return await res.TryReadAsAmazonResponseAsync<SearchKeyResponse>().ConfigureAwait(false);
            }
            finally
            {
                // As with aggregation, one search metric per call, recorded in finally with method
                // and path plus query.
                App.AddHealthMetricWithPivot(
                    HealthMetrics.CloudDriveService.Search,
                    _localization.RegionPivot,
                    1,
                    string.Format("{0}: {1}", req.Method, req.RequestUri.PathAndQuery),
                    LogEventLevel.Information);
            }
        }

        private long GetComputedMaxDownloadServerThrottle()
        {
            // Takes the larger of the customer and app KB/s limits and converts it to bytes per
            // second, so 500 and 2000 give 2048000.
            return Math.Max(CustomerSettings.DownloadTransferKiloBytesPerSecond, _appSettings.NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond) * 1024;
        }

        private long GetComputedMaxUploadServerThrottle()
        {
            return Math.Max(CustomerSettings.UploadTransferKiloBytesPerSecond, _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond) * 1024;
        }

        private int GetComputedMaxSleepTime()
        {
            // Converts seconds to milliseconds, so 5 gives 5000.
            return _appSettings.NetworkThrottlingMaxSleepTimeInSeconds * 1000;
        }
        public async Task<AmazonHttpResponse<ObservableStream>> DownloadThumbnail(
                string nodeId,
                string ownerId = null,
                string viewBox = null,
                string fit = null,
                string cropOffset = null,
                string cropSize = null,
                int? quality = null
            )
        {
            // ownerId is skipped when null or empty, while the other options are skipped only when
            // null, so an empty string for them is still sent.
            var nvc = new NameValueCollection();
            if (!string.IsNullOrEmpty(ownerId))
                nvc.Add("ownerId", ownerId);
            if (viewBox != null)
                nvc.Add("viewBox", viewBox);
            if (fit != null)
                nvc.Add("fit", fit);
            if (cropOffset != null)
                nvc.Add("cropOffset", cropOffset);
            if (cropSize != null)
                nvc.Add("cropSize", cropSize);
            if (quality != null)
                nvc.Add("quality", quality.ToString());
            // The jpeg encoding is requested on every call, whatever other options are passed.
            nvc.Add("encoding", "jpeg");

            string url = await GetThumbnailUrl(nodeId).ConfigureAwait(false);

            var builder = new UriBuilder(url);
            // Replaces any query already on the thumbnail URL with the collected parameters.
            builder.Query = nvc.ToUrlEncodedQuery();

            url = builder.ToString();

            var res = await Client.SendAsync(CreateRequest(HttpMethod.Get, url)).ConfigureAwait(false);

            // A failed status or missing content yields a response with status, URL and ETag but
            // no Data.
            if (!res.IsSuccessStatusCode || res.Content == null)
            {
                App.Logger.Error("Couldn't get thumbnail for {nodeId}", nodeId);
                return new AmazonHttpResponse<ObservableStream>
                {
                    RequestUrl = res.RequestMessage?.RequestUri?.ToString(),
                    RequestMethod = res.RequestMessage?.Method?.ToString(),
                    StatusCode = res.StatusCode,
                    ETag = res.Headers?.ETag?.ToString()
                };
            }

            Stream stream = await res.Content.ReadAsStreamAsync().ConfigureAwait(false);
            var observableStream = new ObservableStream(stream, true);

            // On success the caller gets the same request metadata plus the wrapped body stream in
            // Data.
            var result = new AmazonHttpResponse<ObservableStream>
            {
                RequestUrl = res.RequestMessage?.RequestUri?.ToString(),
                RequestMethod = res.RequestMessage?.Method?.ToString(),
                StatusCode = res.StatusCode,
                ETag = res.Headers?.ETag?.ToString(),
                Data = observableStream
            };

            return result;
        }
    }
}
