/*
 * Pairs a log file's info with the size and entry limits that apply to it, so the limits carry
 * over when the sink rolls to the next file.
 */
namespace Serilog.Sinks.RollingFileAlternate.Sinks.SizeRollingFileSink {
    internal class SizeLimitedLogFileDescription {
        public readonly long SizeLimitBytes;
        public readonly int MetricEntryLimit;
        public readonly SizeLimitedLogFileInfo LogFileInfo;

        public SizeLimitedLogFileDescription(SizeLimitedLogFileInfo logFileInfo, long sizeLimitBytes, int metricEntryLimit) {
            LogFileInfo = logFileInfo;
            SizeLimitBytes = sizeLimitBytes;
            MetricEntryLimit = metricEntryLimit;
        }

        public string FileName => LogFileInfo.FileName;

        internal SizeLimitedLogFileDescription Next() {
            // Only the file info advances; both limits are copied unchanged.
            return new SizeLimitedLogFileDescription(LogFileInfo.Next(), SizeLimitBytes, MetricEntryLimit);
        }
    }
}
