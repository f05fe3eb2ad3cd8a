using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Extensions;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    ///     Extension methods for <see cref="IHttpClient" />.
    /// </summary>
    public static class AmazonHttpClientExtensions
    {
        /// <summary>
        ///     Send an HTTP GET request to a given URL
        /// </summary>
        public static Task<HttpResponseMessage> GetAsync(this IHttpClient http, Uri url, CancellationToken cancellationToken)
        {
            http.ThrowIfNull(nameof(http));
            url.ThrowIfNull(nameof(url));
            return http.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancellationToken);
        }

        /// <summary>
        ///     Send an HTTP GET request to a given URL
        /// </summary>
        public static Task<HttpResponseMessage> GetAsync(this IHttpClient http, string url, CancellationToken cancellationToken)
        {
            // These checks run before any request is built, so a missing argument fails at the
            // call rather than inside the returned task.
            http.ThrowIfNull(nameof(http));
            url.ThrowIfNull(nameof(url));
            // HttpRequestMessage parses the string itself, so a malformed address throws here as
            // UriFormatException, and a relative one is sent as given.
            return http.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancellationToken);
        }

        /// <summary>
        ///     Send an HTTP request message to a given URL
        /// </summary>
        public static Task<HttpResponseMessage> SendAsync(this IHttpClient http, HttpRequestMessage request)
        {
            http.ThrowIfNull(nameof(http));
            request.ThrowIfNull(nameof(request));
            // This overload passes CancellationToken.None, so the send cannot be cancelled by the
            // caller.
            return http.SendAsync(request, CancellationToken.None);
        }
    }
}
