/*
 * Extension methods that convert between SyncStatus and TransferStatus. TransferStatus.Retrying is
 * added on the way out and folded back into Waiting on the way in.
 */
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public static class SyncStatusExtensions
    {
        public static TransferStatus ToTransferStatus(this SyncStatus status, int retries)
        {
            // A waiting record is shown as Retrying only after more than one retry. For example,
            // retries 2 gives Retrying, while retries 0 or 1 stays Waiting.
            if (status == SyncStatus.Waiting && retries > 1)
            {
                return TransferStatus.Retrying;
            }

            // The cast maps by underlying numeric value, so every shared member must have the same
            // number in both enums.
            return (TransferStatus) status;
        }

        public static SyncStatus ToSyncStatus(this TransferStatus status)
        {
            if (status == TransferStatus.Retrying)
            {
                return SyncStatus.Waiting;
            }

            return (SyncStatus) status;
        }

        [CanBeNull]
        public static SyncStatus? ToSyncStatus([CanBeNull] this TransferStatus? status)
        {
            // A null input falls through to return null. Any other value is mapped the same way as
            // in the non-nullable overload.
            if (status.HasValue && status.Value == TransferStatus.Retrying)
            {
                return SyncStatus.Waiting;
            }

            if (status.HasValue)
            {
                return (SyncStatus) status.Value;
            }

            return null;
        }
    }
}
