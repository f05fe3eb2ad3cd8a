/*
 * A rolling file sink for business metric events that writes each event's Fields as one line of
 * JSON and schedules uploads at the interval from the settings.
 */
using System.IO;
using Newtonsoft.Json;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Writes each business metric as one JSON line of its fields and uploads the files every
    /// SendBusinessMetricsTimeInSeconds.
    /// </summary>
    public class BusinessMetricSink : UploadingRollingFileSink<BusinessMetricEvent>
    {
        public BusinessMetricSink(string path, long fileSizeLimit, int retainedFileCountLimit, BusinessMetricUploader uploader,
            TickTockTimer timer, IAppSettings appSettings)
            : base(path, new FieldsFormatter(), fileSizeLimit, retainedFileCountLimit, uploader)
        {
            SendEvery(timer, () => appSettings.SendBusinessMetricsTimeInSeconds);
        }

        private class FieldsFormatter : ITextFormatter
        {
            public void Format(LogEvent logEvent, TextWriter output)
            {
                // The cast assumes that only BusinessMetricEvent reaches this formatter;
                // Formatting.None keeps the JSON on one line.
                output.Write(JsonConvert.SerializeObject(((BusinessMetricEvent)logEvent).Fields, Formatting.None));
                // Ends each record with a line feed, whatever the platform's newline is.
                output.Write('\n');
            }
        }
    }
}
