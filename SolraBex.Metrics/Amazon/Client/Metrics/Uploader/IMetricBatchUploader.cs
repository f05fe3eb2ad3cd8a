using System.Threading.Tasks;

namespace Amazon.Client.Metrics.Uploader
{
    /// <summary>
    /// Uploads the content specified by the file path.
    /// </summary>
    internal interface IMetricBatchUploader
    {
        /// <summary>
        /// Failures are reported through the feedback provider rather than faulting the task.
        /// </summary>
        Task UploadMetricBatch(string metricBatchPath);
    }
}
