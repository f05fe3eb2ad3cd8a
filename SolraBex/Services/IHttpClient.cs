/*
 * Sends an HTTP request asynchronously with a cancellation token.
 */
using Amazon.CloudDrive.Services.CloudDrive;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services
{
    public interface IHttpClient
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
        /// <summary>
        /// This overload also takes an IHttpConfig, which carries a Timeout for this one call.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken, IHttpConfig config);
    }
}
