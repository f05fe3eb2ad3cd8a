/*
 * Supplies fixed default limits and the upload endpoint for metric batching, with the batch size
 * limit, upload interval and endpoint drawn from shared constants.
 */
using NullGuard;

namespace Amazon.Client.Metrics {
    /// <summary>
    /// 1024 * 64 = 65,536 bytes per batch. 3600 seconds means an hourly upload.
    /// </summary>
    internal class DefaultMetricsClientConfiguration : IMetricsClientConfiguration {
        public int MaxRetainFileCount => 20;
        public int MaxMetricEntriesPerBatch => 300;
        public long MaxMetricBatchFileSizeInBytes => Constants.MaxMetricBatchFileSizeInBytes;
        public int MaxMetricBatchOpenTimeInMinutes => 30;
        public int MinMetricBatchUploadIntervalInSeconds => Constants.OneHour;
        /// <summary>
        /// Expiry is counted in days, unlike the minutes and seconds used by the neighbouring time
        /// limits.
        /// </summary>
        public int MaxMetricBatchExpirationTimeInDays => 7;
        public string MetricBatchEndPoint => Constants.DMSMetricBatchEndPoint;
    }
}
