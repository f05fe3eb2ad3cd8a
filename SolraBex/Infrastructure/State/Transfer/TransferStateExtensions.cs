/*
 * Derives status text and yes/no flags from the Stats of an IGlobalTransferState, and every method
 * throws on a null state. Completed, Pending and Suspended differ in how they treat suspended
 * transfers. For example, 0 in progress, 0 queued and 2 suspended gives Completed false, Pending
 * false and Suspended true. WithErrors and WithoutErrors look only at FailedCount.
 */
using System;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public static class TransferStateExtensions
    {
        public static string ToStatusPopupSummary(this IGlobalTransferState transferState)
        {
            if (transferState == null)
                throw new ArgumentNullException(nameof(transferState));

            var stats = transferState.Stats;
            // Suspended transfers are left out here, unlike in TransferStats.RemainingCount.
            var remaining = stats.InProgressCount + stats.QueuedCount;

            // The failure count picks singular or plural error strings. With no failures and
            // nothing remaining, or with a negative failure count, the result is empty. Example: 3
            // remaining and 1 failed selects the remaining-and-error string with the arguments 3
            // and 1.
            if (stats.FailedCount == 0 && remaining > 0)
            {
                return string.Format(Strings.clouddrive_desktop_statuspopup_stats_remaining, remaining);
            }

            if (stats.FailedCount == 1)
            {
                if (remaining > 0)
                {
                    return string.Format(Strings.clouddrive_desktop_statuspopup_stats_remaininganderror, remaining, stats.FailedCount);
                }

                return string.Format(Strings.clouddrive_desktop_statuspopup_stats_error, stats.FailedCount);
            }

            if (stats.FailedCount > 1)
            {
                if (remaining > 0)
                {
                    return string.Format(Strings.clouddrive_desktop_statuspopup_stats_remaininganderrors, remaining, stats.FailedCount);
                }

                return string.Format(Strings.clouddrive_desktop_statuspopup_stats_errors, stats.FailedCount);
            }

            return string.Empty;
        }

        public static bool Completed(this IGlobalTransferState transferState)
        {
            if (transferState == null)
                throw new ArgumentNullException(nameof(transferState));

            return transferState.Stats.InProgressCount + transferState.Stats.QueuedCount + transferState.Stats.SuspendedCount == 0;
        }

        public static bool Pending(this IGlobalTransferState transferState)
        {
            if (transferState == null)
                throw new ArgumentNullException(nameof(transferState));

            return transferState.Stats.InProgressCount + transferState.Stats.QueuedCount > 0;
        }

        public static bool Suspended(this IGlobalTransferState transferState)
        {
            if (transferState == null)
                throw new ArgumentNullException(nameof(transferState));

            // Pending takes precedence over suspended: 1 queued and 2 suspended counts as Pending,
            // not Suspended.
            return !transferState.Pending() && transferState.Stats.SuspendedCount > 0;
        }

        public static bool WithErrors(this IGlobalTransferState transferState)
        {
            if (transferState == null)
                throw new ArgumentNullException(nameof(transferState));

            return transferState.Stats.FailedCount > 0;
        }

        public static bool WithoutErrors(this IGlobalTransferState transferState)
        {
            if (transferState == null)
                throw new ArgumentNullException(nameof(transferState));

            return transferState.Stats.FailedCount == 0;
        }
    }
}
