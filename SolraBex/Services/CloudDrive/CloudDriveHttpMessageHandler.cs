/*
 * Adds Cloud Drive headers to each outgoing HTTP request, then hands it to the base Amazon handler
 * and records health metrics. For each send, it reads the current customer settings and adds a
 * source header when a device source id exists. It scopes the logger to any request id already on
 * the request, awaits an access token from the auth service, and adds the token and encoded app id
 * headers. Only after that does it call the base handler. A request metric is recorded whether or
 * not that call throws, and an extra warning metric is recorded for 429 responses.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public class CloudDriveHttpMessageHandler : AmazonHttpMessageHandler
    {
        public const string AccessTokenHeaderName = "x-amz-access-token";
        public const string AppId = "<your-app-id>";
        public const string AppIdHeaderName = "x-amz-clouddrive-appid";
        public const string SourceHeaderName = "x-amzn-clouddrive-source";

        /// <summary>
        /// Computed once when the class loads and reused as the app id header value on every
        /// request.
        /// </summary>
        public static readonly string EncodedAppId = EncodeAppId(AppId);

        private readonly IAuthService _authService;
        private readonly Mutable<ICustomerSettings> _customerSettings;

        public CloudDriveHttpMessageHandler([NotNull] IAuthService authService, [NotNull] Mutable<ICustomerSettings> customerSettings)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        private static string EncodeAppId(string appId)
        {
            var raw = System.Text.Encoding.UTF8.GetBytes(appId);
            var b64 = Convert.ToBase64String(raw);
            // Strips Base64 padding, so for example the bytes of "ab" encode to "YWI=" and are
            // sent as "YWI".
            return b64.Replace("=", string.Empty);
        }

        protected override async Task<HttpResponseMessage> SendAsync([NotNull] HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Settings are read on every send, so a changed DeviceSourceId applies to later
            // requests. Null settings or a blank id leave the source header off.
            var customerSettings = _customerSettings.Invoke();
            if (!string.IsNullOrWhiteSpace(customerSettings?.DeviceSourceId))
            {
                request.Headers.Add(SourceHeaderName, customerSettings.DeviceSourceId);
            }
            var sourceContext = "";
            var logger = App.Logger;

            // The first of the two request id headers that is present only tags the logger's
            // SourceContext. With neither present, the logger stays untagged.
            var beforeRequestId = request.Headers.GetValue("x-amzn-RequestId") ?? request.Headers.GetValue("x-amz-request-id");
            if (beforeRequestId != null)
            {
                sourceContext = sourceContext + "request: " + beforeRequestId;
            }

            if (!string.IsNullOrEmpty(sourceContext))
            {
                logger = logger.ForContext("SourceContext", sourceContext);
            }

            logger.Verbose("Getting access token for request.");


            // The token must be obtained before the headers are added, because both auth headers
            // go on before the request reaches the base handler.
            var accessToken = await _authService.GetAccessTokenAsync().ConfigureAwait(false);
            {
                request.Headers?.Add(AccessTokenHeaderName, accessToken.Value);
                request.Headers?.Add(AppIdHeaderName, EncodedAppId);

            }

            HttpResponseMessage response = null;
            var httpProperties = new AmazonHttpRequestProperties();
            if (request.Properties != null)
            {
                // When the request carries properties, they are wrapped so that their MethodName
                // can label the throttling metric below.
                httpProperties = new AmazonHttpRequestProperties(request.Properties);
            }
            try
            {
                logger.Verbose("Passing request through to {0}.", nameof(AmazonHttpMessageHandler));
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Runs in finally, so a request is counted even when the base handler throws. In
                // that case the response stays null and the 429 check is skipped.
                App.AddHealthMetric(HealthMetrics.CloudDriveService.Request, 1, null, LogEventLevel.Information);
                if (response != null && response.StatusCode == (System.Net.HttpStatusCode)429)
                {
                    // The label is the MethodName if one is set, otherwise the HTTP method
                    // followed by the path and query.
                    App.AddHealthMetric(HealthMetrics.Fatal.TooManyRequests, 1, httpProperties.MethodName ?? request.Method + request.RequestUri.PathAndQuery ?? "", LogEventLevel.Warning);
                }
            }
            return response;
        }
    }
}
