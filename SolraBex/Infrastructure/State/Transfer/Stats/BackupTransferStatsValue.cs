/*
 * Row shape for an SQLite query of backup transfer totals. It holds the same twelve per-state
 * counts and byte sums as TransferStatsValue, plus ScheduleId and ContentType columns that tie
 * each row to a schedule and a content type.
 */
using SQLite;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    public struct BackupTransferStatsValue
    {
        /// <summary>
        /// Column names come from nameof, so renaming a property also changes which result column
        /// it reads, and query column aliases must match these names.
        /// </summary>
        [Column(nameof(ScheduleId))]
        public string ScheduleId { get; set; }

        [Column(nameof(ContentType))]
        public Database.ContentType ContentType { get; set; }

        [Column(nameof(InProgressCount))]
        public int InProgressCount { get; set; }
        [Column(nameof(QueuedCount))]
        public int QueuedCount { get; set; }
        [Column(nameof(FailedCount))]
        public int FailedCount { get; set; }
        [Column(nameof(CompletedCount))]
        public int CompletedCount { get; set; }
        [Column(nameof(CanceledCount))]
        public int CanceledCount { get; set; }
        [Column(nameof(SuspendedCount))]
        public int SuspendedCount { get; set; }


        [Column(nameof(InProgressBytes))]
        public long InProgressBytes { get; set; }
        [Column(nameof(QueuedBytes))]
        public long QueuedBytes { get; set; }
        [Column(nameof(FailedBytes))]
        public long FailedBytes { get; set; }
        [Column(nameof(CompletedBytes))]
        public long CompletedBytes { get; set; }
        [Column(nameof(CanceledBytes))]
        public long CanceledBytes { get; set; }
        [Column(nameof(SuspendedBytes))]
        public long SuspendedBytes { get; set; }
    }
}
