/*
 * A rolling file sink for PmetEvent lines that writes each event's rendered message and schedules
 * uploads at the interval from the settings.
 */
using Amazon.Diagnostics.Spectator.Shared;
using Serilog;
using Serilog.Formatting.Display;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Writes health metric lines (PmetEvent) and uploads the files every SendPmetLogsTimeInSeconds.
    /// </summary>
    public class PmetSink : UploadingRollingFileSink<PmetEvent>
    {
        public PmetSink(string path, long fileSizeLimit, int retainedFileCountLimit, KindleLogFormat10Uploader uploader,
            TickTockTimer timer, IAppSettings appSettings)
            : base(path, new MessageTemplateTextFormatter("{Message}{NewLine}", null), fileSizeLimit, retainedFileCountLimit, uploader)
        {
            SendEvery(timer, () => appSettings.SendPmetLogsTimeInSeconds);
        }
    }
}
