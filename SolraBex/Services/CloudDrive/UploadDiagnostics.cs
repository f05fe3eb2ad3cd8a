using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Outcome of a transfer step, as written to the diagnostics log.
    /// </summary>
    public enum Result
    {
        Downloading,
        UploadRequestSucceeded,
        UploadRequestFailed,
        AbortedByClient
    }

    public enum ExceptionType
    {
        UploadRequestFailed
    }

    /// <summary>
    /// Keys of the values logged with a transfer.
    /// </summary>
    public static class DiagnosticsReport
    {
        public const string DownloadRequestID = "DownloadRequestID";
        public const string UploadRequestID = "UploadRequestID";
        public const string CloudDriveClientSideId = "CloudDriveClientSideId";
    }

    /// <summary>
    /// An upload the service answered with an error.
    /// </summary>
    public class CloudUploadException : Exception
    {
        public CloudUploadException(ExceptionType type, string status, string requestId, string error)
            : base($"{type}: status {status}, request id {requestId}: {error}")
        {
            Type = type;
            Status = status;
            RequestId = requestId;
        }

        public ExceptionType Type { get; }

        public string Status { get; }

        public string RequestId { get; }
    }

    /// <summary>
    /// Transfer diagnostics: failures and breadcrumbs (steps reached) go to the log with their
    /// values, so one transfer can be followed.
    /// </summary>
    public static class TransferDiagnosticsExtensions
    {
        public static void TrackSentry(this Exception exception, Result result, IDictionary<string, object> extra = null) =>
            App.Logger.Error(exception, "{0} failed {1}", result, Format(extra));

        public static void TrackSentry(this CancellationToken cancellationToken, Result result, Exception exception, IDictionary<string, object> extra = null) =>
            App.Logger.Warning(exception, "{0}{1} {2}", result, cancellationToken.IsCancellationRequested ? " (cancelled)" : string.Empty, Format(extra));

        public static void ThrowBreadcrumb(this CancellationToken cancellationToken, Result result, IDictionary<string, object> extra = null) =>
            App.Logger.Debug("{0}{1} {2}", result, cancellationToken.IsCancellationRequested ? " (cancelled)" : string.Empty, Format(extra));

        /// <summary>
        /// Leaves the breadcrumb when the token is cancelled; dispose the registration when done.
        /// </summary>
        public static CancellationTokenRegistration RegisterSentryBreadcrumb(this CancellationToken cancellationToken, Result result, IDictionary<string, object> extra = null) =>
            cancellationToken.Register(() => cancellationToken.ThrowBreadcrumb(result, extra));

        /// <summary>
        /// A source cancelled with the token or after the timeout, whichever comes first.
        /// </summary>
        public static CancellationTokenSource LinkedWithTimeout(this CancellationToken cancellationToken, TimeSpan timeout, AmazonHttpRequestProperties properties = null)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            source.CancelAfter(timeout);
            source.Token.Register(() =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    App.Logger.Warning("{0} timed out after {1}", properties?.MethodName ?? "Request", timeout);
                }
            });
            return source;
        }

        /// <summary>
        /// The stream as read by an upload: reads stop once the token is cancelled, and the
        /// progress is logged each time another step of bytes has been read.
        /// </summary>
        public static ObservableStream ObserverWrite(this Stream stream, long step, CancellationToken cancellationToken)
        {
            var observed = new CancellableStream(stream, cancellationToken, leaveOpen: true);
            long read = 0, next = step;
            observed.OnRead.Subscribe(count =>
            {
                read += count;
                if (read >= next)
                {
                    next += step;
                    App.Logger.Verbose("{0}: {1} bytes read", observed, read);
                }
            });
            return observed;
        }

        private static string Format(IDictionary<string, object> extra) =>
            extra == null ? string.Empty : string.Join(", ", extra.Select(pair => $"{pair.Key}={pair.Value}"));
    }

    /// <summary>
    /// Stall and slow-transfer limits of a download, from the app settings.
    /// </summary>
    public class ObservableStreamTimeoutConfiguration
    {
        public TimeSpan ReadTimeout { get; set; }

        public long MinBytesPerSecond { get; set; }

        public int MaxConsecutiveSlowTransferEvents { get; set; }

        public static ObservableStreamTimeoutConfiguration FromApplicationSettings(IAppSettings appSettings) =>
            new ObservableStreamTimeoutConfiguration
            {
                ReadTimeout = TimeSpan.FromSeconds(appSettings.CloudDriveServiceDownloadTimeoutInSeconds),
                MinBytesPerSecond = appSettings.CloudDriveServiceDownloadMinTransferBytesPerSecond,
                MaxConsecutiveSlowTransferEvents = appSettings.MaxConsecutiveSlowDownloadEvents
            };
    }
}
