/*
 * Sets up the shared upload base for business metric files with ContentTypeUserLogs and the label
 * "business", and throws ArgumentNullException for a null client, app info or detector.
 */
using System;
using System.Net.Http;
using Amazon.Auth.Map;
using Amazon.Diagnostics.Spectator.Shared;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Uploads the business metric files (JSON lines) to DET.
    /// </summary>
    public class BusinessMetricUploader : DetUploader
    {
        public BusinessMetricUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector, IAppSettings appSettings)
            : base(httpClient, appInfo, detector, appSettings, ContentTypeUserLogs, "business")
        {
            // These checks run only after the base constructor has already received the same
            // arguments.
            if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (detector == null) throw new ArgumentNullException(nameof(detector));
        }
    }
}
