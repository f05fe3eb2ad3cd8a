/*
 * Accumulates a live ITransferStats into a TransferStatsValue, the reverse direction of
 * TransferStatsExtensions.Add. Several stats objects can be summed into one snapshot by starting
 * from a default value and adding each in turn.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    [ExcludeFromCodeCoverage]
    public static class TransferStatsValueExtensions
    {
        /// <summary>
        /// The receiver is a struct passed by reference, so the sums change the caller's value.
        /// </summary>
        public static void Add(this ref TransferStatsValue toStatsValue, ITransferStats statsToAdd)
        {
            // A null source throws before any field changes, so the value is never left half
            // added.
            if (statsToAdd == null)
                throw new ArgumentNullException(nameof(statsToAdd));

            // Example: a QueuedCount of 2 in the value plus 5 in the stats leaves 7.
            toStatsValue.InProgressCount += statsToAdd.InProgressCount;
            toStatsValue.QueuedCount += statsToAdd.QueuedCount;
            toStatsValue.FailedCount += statsToAdd.FailedCount;
            toStatsValue.CompletedCount += statsToAdd.CompletedCount;
            toStatsValue.CanceledCount += statsToAdd.CanceledCount;
            toStatsValue.SuspendedCount += statsToAdd.SuspendedCount;
            toStatsValue.InProgressBytes += statsToAdd.InProgressBytes;
            toStatsValue.QueuedBytes += statsToAdd.QueuedBytes;
            toStatsValue.FailedBytes += statsToAdd.FailedBytes;
            toStatsValue.CompletedBytes += statsToAdd.CompletedBytes;
            toStatsValue.CanceledBytes += statsToAdd.CanceledBytes;
            toStatsValue.SuspendedBytes += statsToAdd.SuspendedBytes;
        }
    }
}
