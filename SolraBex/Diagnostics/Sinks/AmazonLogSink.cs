using Amazon.Diagnostics.Spectator.Shared;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// The app's text log. Its files are uploaded only on request (SendLogsForProcessing).
    /// </summary>
    public class AmazonLogSink : UploadingRollingFileSink<LogEvent>, IAmazonLogs
    {
        public AmazonLogSink(string pathFormat, LogUploader logUploader, ITextFormatter textFormatter,
            long fileSizeLimitBytes, int retainedFileCountLimit)
            : base(pathFormat, textFormatter, fileSizeLimitBytes, retainedFileCountLimit, logUploader)
        {
        }
    }
}
