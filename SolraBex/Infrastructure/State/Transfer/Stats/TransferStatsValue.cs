/*
 * Plain value snapshot of the twelve transfer counters, with no change notification and no derived
 * totals. As a struct it is copied on assignment, so it can be handed to TransferStats.Update or
 * the Add extensions without sharing state.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    [ExcludeFromCodeCoverage]
    public struct TransferStatsValue
    {
        public int InProgressCount { get; set; }
        public int QueuedCount { get; set; }
        public int FailedCount { get; set; }
        public int CompletedCount { get; set; }
        public int CanceledCount { get; set; }
        public int SuspendedCount { get; set; }

        public long InProgressBytes { get; set; }
        public long QueuedBytes { get; set; }
        public long FailedBytes { get; set; }
        public long CompletedBytes { get; set; }
        public long CanceledBytes { get; set; }
        public long SuspendedBytes { get; set; }
    }
}
