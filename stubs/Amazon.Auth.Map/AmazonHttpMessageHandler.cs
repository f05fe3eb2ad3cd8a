// Stand-in for the sign-in library (Amazon.Auth.Map): the HTTP handler the app's handlers derive from.
using System.Net.Http;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// A plain HttpClientHandler. The app sets redirects and decompression on it; the proxy comes from the app's
    /// IWebProxyService.ConfigureProxy(handler), which the app calls where it builds the handler.
    /// </summary>
    public class AmazonHttpMessageHandler : HttpClientHandler
    {
    }
}
