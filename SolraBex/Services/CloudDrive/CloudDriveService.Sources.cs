using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Helpers;
using Serilog;
using JetBrains.Annotations;
using Amazon.Auth.Map;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// This is the main CloudDrive service client class.
    /// Before using any API in this class you need to set your authentication manager and have an authenticated session.
    /// This calls uses a .Net 4.0 feature called TPL (Task Parallel Library).
    /// The tasks can be asynchronous if you perform an operation on the task instance you've got. 
    /// For example:
    /// GetMetadata().Result, get the result and keeps the task synchronous
    /// GetMetadata().ContinueWith(t => {}), asynchronous code that keeps on executing after the the method call is ended, in contrast to synchronous code that wquld block the execution.
    /// Follow http://blogs.msdn.com/b/pfxteam/archive/2012/05/05/async-await-for-c-and-visual-basic.aspx to learn more about async flow in .NET.
    /// </summary>
    [PublicAPI]
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider
    {
        /// <summary>
        /// Setups the source, such as an amazon drive client, or a device.
        /// </summary>
        /// <param name="requestObj">The request object.</param>
        /// <returns>Source id.</returns>
        public async Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource(SetupSourceRequest requestObj)
        {
            var url = await GetAccountUrl("source").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Post, url);
            // The request object is serialized as-is. A null requestObj is not checked here.
            request.Content = AddJsonObjectContent(requestObj);

            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                return await response.TryReadAsAmazonResponseAsync<SetupSourceResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the information about the user's Amazon Drive subscriptions including cancelled subscriptions. 
        /// </summary>
        /// <returns>A <see cref="GetSubscriptionsResponse"/> object which contains the user's Amazon Drive subscriptions information.</returns>
        public async Task<AmazonHttpResponse<GetSubscriptionsResponse>> GetSubscriptions()
        {
            // The query string goes in as part of the path, so GetAccountUrl only prefixes it with
            // a slash and keeps the query intact.
            var path = "subscriptions?include=CANCELLED_SUBSCRIPTIONS";

            var url = await GetAccountUrl(path).ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, url);
            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                return await response.TryReadAsAmazonResponseAsync<GetSubscriptionsResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the account path. /account/{user based url}
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Formatted url.</returns>
        private async Task<string> GetAccountUrl(string path)
        {
            // Adding a leading slash here means callers can pass "usage" or "/usage". Either way
            // the result becomes "account/usage". A null or empty path yields just "account".
            if (!string.IsNullOrEmpty(path) && !path.StartsWith("/", StringComparison.Ordinal))
            {
                path = "/" + path;
            }

            return await GetMetadataUrl("account" + path).ConfigureAwait(false);
        }
    }
}
