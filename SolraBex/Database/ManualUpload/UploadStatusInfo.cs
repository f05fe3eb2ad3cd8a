/*
 * Receives per-schedule upload counts through the SQLite column names such as totalItems. From
 * them it derives the remaining and completed counts and a single overall transfer status.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;
using TargetType = Amazon.CloudDrive.Services.TargetType;

namespace Amazon.CloudDrive.Database.ManualUpload {
	[ExcludeFromCodeCoverage]
	public class UploadStatusInfo {
		[Column("scheduleId")] public string ScheduleId { get; set; }
		[Column("totalItems")] public int TotalCount { get; set; }
		[Column("processingItems")] public int ProcessingItems { get; set; }
		[Column("queuedItems")] public int QueuedItems { get; set; }
		[Column("remainingBytes")] public long RemainingBytes { get; set; }
		[Column("remainingNonImageBytes")] public long RemainingNonImageBytes { get; set; }
		[Column("erroredItems")] public int ErrorCount { get; set; }
		[Column("canceledItems")] public int CanceledCount { get; set; }
		[Column("suspendedItems")] public int SuspendedCount { get; set; }
		public int RemainingCount => QueuedItems + ProcessingItems;
		/// <summary>
		/// Errored, canceled and suspended items count as completed here, because only queued and
		/// processing items count as remaining.
		/// </summary>
		public int CompletedCount => TotalCount - RemainingCount;

		public TransferStatus Status {
			get {
				// The checks run in priority order. Example: 0 processing, 3 queued and 0
				// suspended give Processing; with 1 suspended the result is Waiting. Errored and
				// Canceled appear only once nothing is queued or processing.
				if (ProcessingItems > 0 || (RemainingCount > 0 && SuspendedCount == 0)) return TransferStatus.Processing;
				if (QueuedItems > 0) return TransferStatus.Waiting;
				if (ErrorCount > 0) return TransferStatus.Errored;
				if (CanceledCount > 0) return TransferStatus.Canceled;
				return TransferStatus.Completed;
			}
		}
	}
}
