/*
 * Turns a transfer list filter into a set of TransferStatus flags, and tests a status against that
 * set. A filter with no case here gives null, and Includes treats null as matching every status.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Maps the status filters of the transfer lists to the database's TransferStatus flags.
    /// </summary>
    public static class StatusUiToTransferDatabaseMappings
    {
        /// <summary>
        /// The statuses a filter shows, as flags; null for All.
        /// </summary>
        public static TransferStatus? ToTransferStatusFilter(TransferItemFilter filter)
        {
            switch (filter)
            {
                case TransferItemFilter.Waiting:
                    return TransferStatus.Waiting | TransferStatus.Retrying;
                case TransferItemFilter.Processing:
                    return TransferStatus.Processing | TransferStatus.MultipartUploadCompleting | TransferStatus.Completing;
                case TransferItemFilter.Completed:
                    return TransferStatus.Completed;
                case TransferItemFilter.Canceled:
                    return TransferStatus.Canceled;
                case TransferItemFilter.Failed:
                    return TransferStatus.Errored;
                case TransferItemFilter.Syncing:
                    // Syncing takes in the waiting, processing and completing states but not
                    // MultipartUploadCompleting, which the Processing filter does include.
                    return TransferStatus.Waiting | TransferStatus.Retrying | TransferStatus.Processing | TransferStatus.Completing;
                case TransferItemFilter.Skipped:
                    return TransferStatus.Skipped;
                default:
                    return null;
            }
        }

        public static bool Includes(TransferItemFilter filter, TransferStatus status)
        {
            var statuses = ToTransferStatusFilter(filter);
            // Any shared flag is enough. For example, the Waiting filter gives Waiting|Retrying; a
            // status of Retrying leaves a nonzero AND, so the result is true. A status of 0 never
            // matches a non-null filter.
            return statuses == null || (statuses.Value & status) != 0;
        }
    }
}
