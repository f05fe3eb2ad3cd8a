namespace Amazon.CloudDrive.Services {
    using Amazon.CloudDrive.Diagnostics;
    using Serilog.Events;

    /// <summary>
    /// Service to write Business Metrics.
    /// </summary>
    public interface IBusinessMetricService {
        /// <summary>
        /// Adds a business metric of the given event name to Metrics^2.
        /// </summary>
        /// <param name="eventName">Name of the metric as defined in BusinessMetricsEventName enumerator.</param>
        /// <param name="eventCount">The number of times this particular event happened.</param>
        /// <param name="eventTag">Additional text to add to any Business Metric fields.</param>
        /// <param name="pageName">The name of the page user was interacting with when the event was triggered.</param>
        /// <param name="level">The severity level at which Business Metric is reported.</param>
        void AddBusinessMetric(BusinessMetrics eventName, long eventCount = 1, string eventTag = null, string pageName = null,
            LogEventLevel level = LogEventLevel.Information, string status = null);

        /// <summary>
        /// Adds a business metric of the given event name to Metrics^2.
        /// </summary>
        /// <param name="fields">Dictionary of event data added to Metrics^2 log.</param>
        /// <param name="level">The severity level at which Business Metric is reported.</param>
        void AddBusinessMetric(System.Collections.Generic.IDictionary<BusinessMetricFields, object> fields,
            LogEventLevel level = LogEventLevel.Information);
    }
}
