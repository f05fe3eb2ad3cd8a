using System;
using Amazon.Client.Metrics;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// Writes the metrics client's upload errors and batch removals to the app log.
    /// </summary>
    public class MetricsFeedbackProvider : IFeedbackProvider
    {
        public void OnError(Exception exc)
        {
            App.Logger.Warning(exc, "Metrics client error");
        }

        public void OnMetricBatchRemoved(string fileName, MetricBatchDeleteReason reason)
        {
            App.Logger.Information("Metric batch {fileName} removed: {reason}", fileName, reason);
        }
    }
}
