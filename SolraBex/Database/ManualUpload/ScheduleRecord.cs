using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using SQLite;
using TargetType = Amazon.CloudDrive.Services.TargetType;

namespace Amazon.CloudDrive.Database.ManualUpload {
	[Table("schedules")]
	public sealed class ScheduleRecord : IMutableScheduleRecord {
		/// <summary>
		/// Replaced, never reset in place, by ResetCancellation; callers holding an earlier Token
		/// keep the cancelled one.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();
		private readonly object _cancelLock = new object();

		/// <summary>
		/// Every new record gets a fresh id and creation time; rows read from the database
		/// overwrite both through the setters.
		/// </summary>
		public ScheduleRecord() {
			ScheduleId = Guid.NewGuid().ToString("n");
			CreatedDate = DateTimeOffset.Now;
		}

		// Needed this to sort otherwise sorting by SQL doesn't know the comparer we're using and just alphabetically
		[Column("created_date")] public DateTimeOffset CreatedDate { get; set; }
		[Column("id"), PrimaryKey] public string ScheduleId { get; set; }
		/// <summary>
		/// Local path and drive identifier together are unique, so the same folder can be scheduled
		/// once per drive.
		/// </summary>
		[Column("local_path"), Indexed(Name = "UIX_schedule_record", Order = 1, Unique = true)] public string LocalPath { get; set; }
		[Column("destination_node_id")] public string DestinationNodeId { get; set; }
		[Column("interval")] public string Interval { get; set; }
		[Column("last_scan_time")] public DateTimeOffset LastScanTime { get; set; }
		[Column("last_deep_scan_time")] public DateTimeOffset LastDeepScanTime { get; set; }
		[Column("content_filter")] public ContentFilter ContentFilter { get; set; }
		[Column("error_code")] public ScheduleError ErrorCode { get; set; }
		[Column("paused")] public bool IsPaused { get; set; }
		[Column("dedupe_photos_videos")] public DeduplicateOptions DeduplicateOptions { get; set; }
		[Column("drive_identifier"), Indexed(Name = "UIX_schedule_record", Order = 2, Unique = true)] public string DriveIdentifier { get; set; }

		public CancellationToken Token => _cts.Token;

		/// <summary>
		/// The unlocked check skips the lock once cancelled; the second check under the lock keeps
		/// Cancel from running twice at the same time.
		/// </summary>
		public void RequestCancellation() {
			if (!_cts.IsCancellationRequested) {
				lock (_cancelLock) {
					if (!_cts.IsCancellationRequested)
						_cts.Cancel();
				}
			}
		}

		/// <summary>
		/// Cancels first so work holding the old token stops, then swaps in a fresh source
		/// atomically before disposing the old one.
		/// </summary>
		public void ResetCancellation() {
			RequestCancellation();
			var oldToken = Interlocked.Exchange(ref _cts, new CancellationTokenSource());
			oldToken.Dispose();
		}

		// Note: ScheduleRecord required because it's assumed within all UploadManagers that destination id won't change
		// lets say user sets up upload destination => albums/first and albums/first gets renamed to albums/second. Previously
		// (because destination id was not set in db - causing recalc each time) - second path would be used for all uploads
		// going forward even though first path existed already. Now because destination nodeId is stored in db for the path
		// with the intention it won't change, we grab second path nodeId on upload (knowing that was the intent) and then
		// going forward this is saved in DB and will 'never' change for the upload path the user intended
		public Task LoadDestinationNode(IBackupPathMapper backupPathMapper) {
			if (backupPathMapper == null) throw new ArgumentNullException(nameof(backupPathMapper));
			return LoadDestinationNodeImpl(backupPathMapper);
		}

		private async Task LoadDestinationNodeImpl(IBackupPathMapper backupPathMapper) {
			var suggestedCloudFolder = backupPathMapper.GetSuggestedCloudPathSegmentsForLocalPath(LocalPath);
			var destinationNode = await backupPathMapper.GetOrCreateBackupDestination(suggestedCloudFolder).ConfigureAwait(false);
			// Left null when no destination could be found or created.
			DestinationNodeId = destinationNode?.NodeId;
		}

		/// <summary>
		/// Identity is the schedule id alone, matching GetHashCode; path and destination changes do
		/// not affect equality.
		/// </summary>
		public override bool Equals([CanBeNull] object obj) {
			var record = obj as ScheduleRecord;
			return record != null &&
				   ScheduleId == record.ScheduleId;
		}

		public override int GetHashCode() {
			return -757807383 + EqualityComparer<string>.Default.GetHashCode(ScheduleId);
		}

		public override string ToString() {
			return $"BackupRecord: path={LocalPath} | destination={DestinationNodeId} | error={ErrorCode}";
		}
	}

	public static class ScheduleRecordExtensions {
		[CanBeNull]
		public static DateTimeOffset? GetNextUploadTime(this IScheduleRecord record, DateTimeOffset uploadDiscoveryTime) {
			if (record == null) throw new ArgumentNullException(nameof(record));
			if (!IntervalExpression.TryParse(record.Interval, out var intervalExpression))
				return uploadDiscoveryTime;
			if (intervalExpression.Equals(IntervalOptionEnumExtensions.ImmediateIntervalExpression))
				return null;
			return intervalExpression.GetNextAfter(record.CreatedDate, uploadDiscoveryTime);
		}
	}
}
