/*
 * Exposes the metrics client's limits and endpoint by reading the app settings on every property
 * access, so a changed setting shows up on the next read without rebuilding this object.
 */
using Amazon.Client.Metrics;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// The metrics client's limits, read from the app settings on every access.
    /// </summary>
    public class MetricsClientConfiguration : IMetricsClientConfiguration
    {
        /// <summary>
        /// Kept so that every property reads the current settings rather than a snapshot.
        /// </summary>
        private readonly IAppSettings _appSettings;

        public MetricsClientConfiguration(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public int MaxRetainFileCount => _appSettings.MetricsMaxRetainFileCount;
        public int MaxMetricEntriesPerBatch => _appSettings.MaxMetricEntriesPerBatch;
        public long MaxMetricBatchFileSizeInBytes => _appSettings.MaxMetricBatchFileSizeInBytes;
        public int MaxMetricBatchOpenTimeInMinutes => _appSettings.MaxMetricBatchOpenTimeInMinutes;
        public int MinMetricBatchUploadIntervalInSeconds => _appSettings.MinMetricBatchUploadIntervalInSeconds;
        public int MaxMetricBatchExpirationTimeInDays => _appSettings.MaxMetricBatchExpirationTimeInDays;
        /// <summary>
        /// Appends "/metricsBatch" to DeviceMetricsUrl as given, so "base" becomes
        /// "base/metricsBatch".
        /// </summary>
        public string MetricBatchEndPoint => $"{_appSettings.DeviceMetricsUrl}/metricsBatch";
    }
}
