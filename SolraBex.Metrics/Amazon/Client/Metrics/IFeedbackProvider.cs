using System;

namespace Amazon.Client.Metrics
{
    /// <summary>
    /// Client callback interface to report client interactions
    /// </summary>
    public interface IFeedbackProvider
    {
        /// <summary>
        /// Receives upload failures, including HTTP errors and file read errors.
        /// </summary>
        void OnError(Exception exc);

        /// <summary>
        /// Invoked when a MetricBatch is deleted due retention policy
        /// </summary>
        /// <param name="fileName">Name of file removed</param>
        /// <param name="reason">Reason for removal</param>
        void OnMetricBatchRemoved(string fileName, MetricBatchDeleteReason reason);
    }
}
