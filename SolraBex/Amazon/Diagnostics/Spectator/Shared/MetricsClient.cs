/*
 * Defines four uploaders, each a DetUploader built with a fixed pair of strings that it hands to
 * the base class, which performs the actual upload. Two of them add behaviour around the base
 * Upload. The crash uploader first discards crash files older than a configured lifetime, without
 * sending them. The KindleLogFormat-1.0 uploader records a success or failure health metric from
 * the result. The log and report uploaders change only the strings given to the base class.
 */
namespace Amazon.Diagnostics.Spectator.Shared
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Amazon.Auth.Map;
    using Amazon.CloudDrive;
    using DetMetrics = Amazon.CloudDrive.HealthMetrics.DetMetrics;
    using IAppInfo = Amazon.CloudDrive.IAppInfo;
    using Serilog.Events;

    [ExcludeFromCodeCoverage]
    public class CrashReportUploader : DetUploader
    {
        private readonly IAppSettings _appSettings;
        public CrashReportUploader(HttpClient httpClient, IAppInfo appInfo,
            INetworkDetector detector, IAppSettings appSettings) : base(httpClient, appInfo, detector, appSettings,
            "CrashReport", "crash")
        {
            // These checks run only after the base constructor has already received the same
            // arguments.
            if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (detector == null) throw new ArgumentNullException(nameof(detector));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            _appSettings = appSettings;
        }

        public override async Task<(bool Success, HttpRequestMessage Request, HttpResponseMessage Response)> Upload(FileInfo fileInfo)
        {
            if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));
            var timeNow = DateTimeOffset.Now;
            // For example, a setting of 86400 seconds makes any crash file created more than a day
            // ago count as expired.
            var lifetime=TimeSpan.FromSeconds(_appSettings.DeleteCrashLogsTimeInSeconds);
            //This threshold determines how old a crash log can be before it is deleted and never uploaded
            var crashExpirationThreshold = timeNow - lifetime;
            var crashFileFullPath =fileInfo.FullName;
            // Expiry uses the file's creation time, not its last write time, so appending to a
            // file does not extend its life.
            if (fileInfo.CreationTime<crashExpirationThreshold)
            {
                // An expired file is deleted from disk before the log line is written, so it can
                // never be retried.
                fileInfo.Delete();
                App.Logger.Information("deleting crash file {filePath} because it exceeds the configured lifetime",
                    crashFileFullPath);
                //we return false and a null request, and that signals the caller not to call SendHealthMetricResult as the request is not processed
                return (false, null, null);
            }
            // Files that have not expired are uploaded unchanged by the base implementation.
            return await base.Upload(fileInfo).ConfigureAwait(false);
        }
    }

    /// <summary>Inherits from DetUploader</summary>
    /// <seealso cref="Amazon.Diagnostics.Spectator.Shared.DetUploader" />
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public class KindleLogFormat10Uploader : DetUploader
    {
        public KindleLogFormat10Uploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector, IAppSettings appSettings)
            : base(httpClient, appInfo, detector, appSettings, "KindleLogFormat-1.0", "metrics")
        {
            if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (detector == null) throw new ArgumentNullException(nameof(detector));
        }

        /// <inheritdoc />
        /// <summary>Uploads the specified file information.</summary>
        /// <param name="fileInfo">The file information.</param>
        public override async Task<(bool Success, HttpRequestMessage Request, HttpResponseMessage Response)> Upload(FileInfo fileInfo)
        {
            if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));
            var callResults = await base.Upload(fileInfo).ConfigureAwait(false);
            // A failure with no response, for example when no request was made, records neither
            // metric; UploadFailed counts only failures where the server actually answered.
            if (callResults.Success)
            {
                App.AddHealthMetric(DetMetrics.UploadSuccess);
            }
            else
            {
                if (callResults.Response != null)
                {
                    App.AddHealthMetric(DetMetrics.UploadFailed);
                }
            }

            // The base result is returned unchanged, so callers see the same tuple whether or not
            // a metric was added.
            return callResults;
        }
    }

    /// <summary>A Log type uploader to upload log files.</summary>
    [ExcludeFromCodeCoverage]
    public class LogUploader : DetUploader
    {
        public LogUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector, IAppSettings appSettings)
            : base(httpClient, appInfo, detector, appSettings, "Logs", "log")
        {
            if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (detector == null) throw new ArgumentNullException(nameof(detector));
        }
    }

    /// <summary>Specialized DetUploader.</summary>
    [ExcludeFromCodeCoverage]
    public class XrayReportUploader : DetUploader
    {
        /// <summary>
        /// This uses the same first base argument as LogUploader and differs only in the second
        /// one.
        /// </summary>
        public XrayReportUploader(HttpClient httpClient, IAppInfo appInfo, INetworkDetector detector, IAppSettings appSettings)
            : base(httpClient, appInfo, detector, appSettings, "Logs",
                "report")
        {
            if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (detector == null) throw new ArgumentNullException(nameof(detector));
        }
    }
}
