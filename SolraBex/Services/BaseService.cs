using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Common ground of the cloud service clients: the transport and the way requests are built.
    /// </summary>
    public abstract class BaseService
    {
        protected BaseService(IHttpClient client)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
        }

        protected IHttpClient Client { get; }

        /// <summary>
        /// A request to an absolute URL; the properties (method name etc.) travel with it for the
        /// message handlers and logs.
        /// </summary>
        protected HttpRequestMessage CreateRequest(HttpMethod method, string url, AmazonHttpRequestProperties properties = null)
        {
            var request = new HttpRequestMessage(method, url);
            properties?.AddProperties(null, request);
            return request;
        }

        protected HttpContent AddJsonObjectContent(object body, JsonSerializerSettings settings = null, bool logContent = false)
        {
            var content = new AmazonJsonContent(body, settings);
            if (logContent)
            {
                App.Logger.Debug("Request body {0}", JsonConvert.SerializeObject(body, settings));
            }

            return content;
        }

        protected Task<HttpResponseMessage> PerformGetRequest(string url, AmazonHttpRequestProperties properties = null) =>
            Client.SendAsync(CreateRequest(HttpMethod.Get, url, properties));

        /// <summary>
        /// PATCH with the body as JSON (nulls left out), or with no body.
        /// </summary>
        protected Task<HttpResponseMessage> PerformPatchRequest(string url, object body = null)
        {
            var request = CreateRequest(new HttpMethod("PATCH"), url);
            if (body != null)
            {
                request.Content = AddJsonObjectContent(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }

            return Client.SendAsync(request);
        }
    }

    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Blocking form of TryReadAsAmazonResponseAsync; the response is disposed.
        /// </summary>
        public static AmazonHttpResponse<T> TryReadAs<T>(this HttpResponseMessage response) where T : class, new() =>
            Task.Run(() => response.TryReadAsAmazonResponseAsync<T>()).GetAwaiter().GetResult();
    }
}
