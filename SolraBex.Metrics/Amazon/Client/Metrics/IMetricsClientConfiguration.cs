namespace Amazon.Client.Metrics
{
    /// <summary>
    /// Read-only copy of the MetricsClient Configuration
    /// </summary>
    public interface IMetricsClientConfiguration
    {
        /// <summary>
        ///  Maximum number of batch files to retain on disk.
        /// </summary>
        int MaxRetainFileCount { get; }
        
        /// <summary>
        /// Maximum number of metric entries per metric batch file.
        /// </summary>
        int MaxMetricEntriesPerBatch { get; }

        /// <summary>
        /// Maximum size of a metric batch file. Measured in bytes.
        /// </summary>
        long MaxMetricBatchFileSizeInBytes { get; }

        /// <summary>
        ///  Maximum amount of time a batch file can remain open. Once the batch file
        ///  has exceeded its open time, it is closed and can be uploaded. 
        ///  Measured in minutes.
        /// </summary>
        int MaxMetricBatchOpenTimeInMinutes { get; }

        /// <summary>
        /// Minimum time between metric uploads attempts. Metric upload transfers are 
        /// batched. Measured in seconds.
        /// </summary>
        int MinMetricBatchUploadIntervalInSeconds { get; }

        /// <summary>
        /// Maximum amount of time a batch file can live before being 
        /// deleted. A closed batch file that has already been uploaded 
        /// or an unused batch file will be deleted once the retention policy 
        /// logic is run. Measured in days.
        /// </summary>
        int MaxMetricBatchExpirationTimeInDays { get; }

        /// <summary>
        /// URL the metric batches are posted to.
        /// </summary>
        string MetricBatchEndPoint { get; }
    }
}
