using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Outermost handler of the app's HTTP clients: passes each request to the given handler and
    /// logs its outcome (method, address, status, time, service request id).
    /// </summary>
    public class AmazonDelegatingHandler<THandler> : DelegatingHandler where THandler : HttpMessageHandler
    {
        public AmazonDelegatingHandler(THandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                App.Logger.Debug("{0} {1} -> {2} in {3} ms (request id {4})", request.Method, request.RequestUri, (int)response.StatusCode,
                    watch.ElapsedMilliseconds, response.Headers.GetValue("x-amzn-RequestId") ?? response.Headers.GetValue("x-amz-request-id"));
                return response;
            }
            catch (Exception e)
            {
                App.Logger.Debug("{0} {1} failed after {2} ms: {3}", request.Method, request.RequestUri, watch.ElapsedMilliseconds, e.Message);
                throw;
            }
        }
    }
}
