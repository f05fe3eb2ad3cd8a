using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Transfer plumbing of the upload and download calls: which client carries the bytes, the
    /// download stream with its stall/slow limits, and the marketplace the path depends on.
    /// </summary>
    public partial class CloudDriveService
    {
        private static IHttpConfig DefaultTimeoutProfile => new TimeoutProfile { Timeout = Timeout.InfiniteTimeSpan };

        private ServiceHostInfo ServiceHost => new ServiceHostInfo { MarketPlaceId = _domainProvider.GetMarketplaceId() };

        /// <summary>
        /// The file transfer client with the profile's timeout, capped at lifeTimeout. Disposing
        /// it leaves the shared client open.
        /// </summary>
        private Task<TransferClient> GetHttpClient(IHttpConfig profile, TimeSpan lifeTimeout)
        {
            var timeout = profile.Timeout == Timeout.InfiniteTimeSpan || profile.Timeout > lifeTimeout ? lifeTimeout : profile.Timeout;
            return Task.FromResult(new TransferClient(_fileTransferClient, new TimeoutProfile { Timeout = timeout }));
        }

        /// <summary>
        /// Fetches a signed download address (no credentials) and hands back the body as a stream
        /// that is cancelled on a stall or a too slow transfer; a failed reply has no Data.
        /// </summary>
        private async Task<AmazonHttpResponse<ObservableStream>> GetStreamAsync(HttpRequestMessage request, ObservableStreamTimeoutConfiguration timeoutConfiguration, CancellationToken cancellationToken)
        {
            var response = await _redirectedDownloadClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var result = new AmazonHttpResponse<ObservableStream>
            {
                RequestUrl = request.RequestUri?.ToString(),
                RequestMethod = request.Method.ToString(),
                StatusCode = response.StatusCode,
                ETag = response.Headers.ETag?.ToString(),
                AmazonRequestId = response.Headers.GetValue(UploadHeaderRequestId)
            };
            if (!response.IsSuccessStatusCode)
            {
                using (response)
                {
                    result.Error = response.ReasonPhrase;
                    result.ErrorType = (int)response.StatusCode >= 500 ? "server-side" : "client-side";
                    result.ErrorDetails = await response.Content.TryReadAsStringAsync().ConfigureAwait(false);
                    return result;
                }
            }

            var body = new DownloadStream(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), response);
            body.SetLength(response.Content.Headers.ContentLength);
            var stream = new CancellableStream(body, cancellationToken, leaveOpen: false);
            stream.SlidingReadTimeout(timeoutConfiguration.ReadTimeout, timeoutConfiguration.MinBytesPerSecond, timeoutConfiguration.MaxConsecutiveSlowTransferEvents, DownloadTimeout);
            result.Data = stream;
            return result;
        }

        private sealed class TimeoutProfile : IHttpConfig
        {
            public TimeSpan Timeout { get; set; }
        }

        private sealed class ServiceHostInfo
        {
            public string MarketPlaceId { get; set; }
        }

        private static class Marketplaces
        {
            public static class Default
            {
                public const string Id = DomainProvider.Constants.UnitedStatesMarketplaceId;
            }
        }

        private sealed class TransferClient : IHttpClient, IDisposable
        {
            private readonly IHttpClient _client;
            private readonly IHttpConfig _config;

            public TransferClient(IHttpClient client, IHttpConfig config)
            {
                _client = client;
                _config = config;
            }

            public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                _client.SendAsync(request, cancellationToken, _config);

            public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken, IHttpConfig config) =>
                _client.SendAsync(request, cancellationToken, config);

            public void Dispose()
            {
            }
        }
    }
}
