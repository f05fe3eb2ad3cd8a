using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Turns certain send failures into HttpResponseMessage results, so callers see a status code
    /// instead of an exception.
    /// </summary>
    public class MacHttpClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            try
            {
                response = await base.SendAsync (request, cancellationToken);
            }
            catch (ObjectDisposedException exception) when (exception.ObjectName == typeof(System.Net.Sockets.NetworkStream).FullName)
            {
                // Treating this like a request timeout since that is what it most likely is.
                response = new HttpResponseMessage (HttpStatusCode.RequestTimeout);
            }
            catch (ObjectDisposedException exception) when (exception.ObjectName == typeof(CloudDriveHttpMessageHandler).FullName)
            {
                // Failures from a disposed CloudDriveHttpMessageHandler get their own status, 709,
                // kept apart from real HTTP codes.
                response = new HttpResponseMessage (Constants.LocalProxySwitchError);
            }
            catch (Exception exception) when (exception.IsExceptionOfType<WebException>() ||
                                              (exception.InnerException != null && exception.InnerException.IsExceptionOfType<WebException>()))
            {
                // Getting the WebException buried in whatever exception this is
                WebException webException = null;
                // The WebException may be the thrown exception itself or its direct inner
                // exception. Nothing deeper is searched.
                if (exception.IsExceptionOfType<WebException>())
                {
                    webException = exception.TryUnwrapAs<WebException>();
                }
                else if (exception.InnerException != null && exception.InnerException.IsExceptionOfType<WebException>())
                {
                    webException = exception.InnerException.TryUnwrapAs<WebException>();
                }

                // If somehow didn't get the WebException, rethrow
                if (webException == null)
                {
                    // Each rethrow keeps the original exception and stack when no status code can
                    // be recovered.
                    throw;
                }

                // Trying to read the HttpWebResponse to get status code, but if that can't be done, rethrowing                
                HttpWebResponse response1;
                // Only a WebException carrying an HttpWebResponse has a status to convert.
                // Connection failures without one are rethrown.
                if ((response1 = webException.Response as HttpWebResponse) == null)
                {
                    throw;
                }

                HttpWebResponse webResponse = response1;

                // Turning the status code into an HttpResponseMessage
                if (!webResponse.TryToGetResponseMessage (request, out response))
                {
                    throw;
                }
            }

            return response;
        }
    }
}
