/*
 * Does in-place arithmetic on ITransferStats: Subtract removes one set of counters from another,
 * and Add folds a TransferStatsValue in, field by field across all twelve counters. Nothing is
 * clamped, so subtracting more than is present leaves negative counts or bytes. Every change goes
 * through the interface setters. On a TransferStats each counter raises its own notification, but
 * the derived remaining and total values get no event, unlike with TransferStats.Update.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    [ExcludeFromCodeCoverage]
    public static class TransferStatsExtensions
    {
        public static void Subtract(this ITransferStats fromStats, ITransferStats statsToRemove)
        {
            if (fromStats == null)
                throw new ArgumentNullException(nameof(fromStats));
            if (statsToRemove == null)
                throw new ArgumentNullException(nameof(statsToRemove));

            // Example: an InProgressCount of 5 minus 2 leaves 3, and 2 minus 5 leaves -3.
            fromStats.InProgressCount -= statsToRemove.InProgressCount;
            fromStats.QueuedCount -= statsToRemove.QueuedCount;
            fromStats.FailedCount -= statsToRemove.FailedCount;
            fromStats.CompletedCount -= statsToRemove.CompletedCount;
            fromStats.CanceledCount -= statsToRemove.CanceledCount;
            fromStats.SuspendedCount -= statsToRemove.SuspendedCount;
            fromStats.InProgressBytes -= statsToRemove.InProgressBytes;
            fromStats.QueuedBytes -= statsToRemove.QueuedBytes;
            fromStats.FailedBytes -= statsToRemove.FailedBytes;
            fromStats.CompletedBytes -= statsToRemove.CompletedBytes;
            fromStats.CanceledBytes -= statsToRemove.CanceledBytes;
            fromStats.SuspendedBytes -= statsToRemove.SuspendedBytes;
        }

        /// <summary>
        /// The value is a struct and cannot be null, so only the target is checked.
        /// </summary>
        public static void Add(this ITransferStats toStats, TransferStatsValue statsValueToAdd)
        {
            if (toStats == null)
                throw new ArgumentNullException(nameof(toStats));

            toStats.InProgressCount += statsValueToAdd.InProgressCount;
            toStats.QueuedCount += statsValueToAdd.QueuedCount;
            toStats.FailedCount += statsValueToAdd.FailedCount;
            toStats.CompletedCount += statsValueToAdd.CompletedCount;
            toStats.CanceledCount += statsValueToAdd.CanceledCount;
            toStats.SuspendedCount += statsValueToAdd.SuspendedCount;
            toStats.InProgressBytes += statsValueToAdd.InProgressBytes;
            toStats.QueuedBytes += statsValueToAdd.QueuedBytes;
            toStats.FailedBytes += statsValueToAdd.FailedBytes;
            toStats.CompletedBytes += statsValueToAdd.CompletedBytes;
            toStats.CanceledBytes += statsValueToAdd.CanceledBytes;
            toStats.SuspendedBytes += statsValueToAdd.SuspendedBytes;
        }
    }
}
