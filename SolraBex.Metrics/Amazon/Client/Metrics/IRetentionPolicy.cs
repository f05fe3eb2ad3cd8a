namespace Amazon.Client.Metrics
{
    /// <summary>
    /// Applies the retention policy to batch files.
    /// </summary>
    internal interface IRetentionPolicy
    {
        /// <summary>
        /// Deletes batch files per the reasons in MetricBatchDeleteReason.
        /// </summary>
        void ApplyPolicy();
    }

    /// <summary>
    /// Passed to OnMetricBatchRemoved to say why a batch file was removed.
    /// </summary>
    public enum MetricBatchDeleteReason
    {
        FileEmpty,
        FileExpired,
        FileMaxRetainCountExceeded
    }
}
