using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// IHttpClient over an HttpClient. Responses are returned once their headers are in, so
    /// downloads can be streamed; Timeout bounds the wait for the headers.
    /// </summary>
    public class AmazonHttpClient : IHttpClient, IDisposable
    {
        private readonly HttpClient _client;
        private ProductInfoHeaderValue _userAgent;

        public AmazonHttpClient(HttpMessageHandler handler)
        {
            _client = new HttpClient(handler ?? throw new ArgumentNullException(nameof(handler)));
        }

        public TimeSpan Timeout
        {
            get => _client.Timeout;
            set => _client.Timeout = value;
        }

        /// <summary>
        /// Sent with every request.
        /// </summary>
        public ProductInfoHeaderValue UserAgent
        {
            get => _userAgent;
            set
            {
                _userAgent = value;
                _client.DefaultRequestHeaders.UserAgent.Clear();
                if (value != null)
                {
                    _client.DefaultRequestHeaders.UserAgent.Add(value);
                }
            }
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        /// <summary>
        /// Sends with the config's timeout as well (the shorter one wins).
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken, IHttpConfig config)
        {
            if (config == null)
            {
                return await SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(config.Timeout);
                return await SendAsync(request, cts.Token).ConfigureAwait(false);
            }
        }

        public void Dispose() => _client.Dispose();
    }
}
