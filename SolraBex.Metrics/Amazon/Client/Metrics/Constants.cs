namespace Amazon.Client.Metrics
{
    internal static class Constants
    {
        public const int DefaultSamples = 1;
        public const long OneByte = 1;
        public const long OneKiloByte = 1024;
        public const int OneSecond = 1;
        public const int OneMinute = 60;
        public const int OneHour = 3600;
        /// <summary>
        /// Enforced in MetricEntry.AddDataPoint.
        /// </summary>
        public const int MaxDataPointsPerMetricEntry = 10;
        /// <summary>
        /// Measured in UTF-8 bytes of the value.
        /// </summary>
        public const int MaxDiscreteValueStringSize = 300;

        // Maximum number of batch files to retain on disk
        // A limit is imposed to avoid clients filling up disk space 
        // in case of upload failures.
        public const int MaxRetainFileCount = 1000;
        /// <summary>
        /// Lower bounds pair with the maximums of the same name, presumably range limits on
        /// configured values.
        /// </summary>
        public const int MinRetainFileCount = 1;

        // Maximum number of metric entries per metric batch
        public const int MaxMetricEntriesPerBatch = 300;
        public const int MinMetricEntriesPerBatch = 1;

        // Maximum size of a metric batch file in bytes
        public const long MaxMetricBatchFileSizeInBytes = OneKiloByte * 64;

        // Minimum size of a metric batch file in bytes
        public const long MinMetricBatchFileSizeInBytes = OneKiloByte;

        // Maximum expiry for an open metric batch file 
        // Note that metric batch files will be flushed and closed if the application uses 
        // the same metric batch for more than MaxMetricBatchOpenTimeInMinutes
        public const int MaxMetricBatchOpenTimeInMinutes = 30;

        // Minimum expiry for an open metric batch file 
        public const int MinMetricBatchOpenTimeInMinutes = 5;

        // Maximum amount of time a metric batch file can live before 
        // being deleted. A closed batch file that has already been uploaded or unused batch files 
        // will be deleted once the retention policy logic is run.
        public const int MaxMetricBatchExpirationTimeInDays = 7;

        // Minimum amount of time a metric batch file can live before 
        // being deleted. 
        public const int MinMetricBatchExpirationTimeInDays = 1;

        // Minimum amount of time between metric uploads attempts. 
        // Metric upload transfers are batched.
        public const int MinMetricBatchUploadIntervalInSeconds = OneSecond * 10 * OneMinute;

        public const string MetricBatchFileNamePrefix = "metricBatch";
        public const string MetricBatchFileNameExtension = "log";
        /// <summary>
        /// Must stay consistent with the prefix and extension above so file listings match
        /// generated batch names.
        /// </summary>
        public const string MetricBatchFilePattern = "metricBatch*.log";
        public const string DMSMetricBatchEndPoint = "https://device-metrics.example/metricsBatch";
    }
}
