using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    /// <summary>
    /// Outcome of uploading one backup record, as stored back on the record.
    /// </summary>
    public class UploadResult
    {
        public TransferStatus Status { get; set; }

        public Node Node { get; set; }

        public TransferError Error { get; set; }

        public RetryReason RetryReason { get; set; }

        public override string ToString() => $"{Status} {Error} {RetryReason} {Node}";
    }
}
