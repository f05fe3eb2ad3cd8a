/*
 * Keeps the app-wide backup upload state: at most one one-time (manual upload) child state and a
 * dictionary of per-schedule child states, each split into photo, video and other counters.
 * Refresh rebuilds everything from the database: Clear zeroes every child, then each stats row is
 * routed by schedule id into its child while all rows are also summed into the global totals.
 * Subscriptions set up in InternalWireEvents add, remove or update children as schedules are
 * created, modified, deleted or queued for scanning, and trigger refreshes after retries and
 * finished uploads. EvaluateState derives the aggregated flags and the paused flag from the
 * children, and OnBackupStateChanged announces each child that appears or goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
	/// <summary>
	/// An aggregated global state for all backups.
	/// </summary>
	public sealed class GlobalBackupTransferState : GlobalTransferState, IGlobalBackupTransferState
	{
		/// <summary>
		/// Name given to the report model built in CreateReportData.
		/// </summary>
		private const string XRaySnippetName = "globalBackupState";
		private readonly IManualUploadDatabase _db;
		private readonly ISchedulesManager _schedulesManager;
		/// <summary>
		/// Publishes a BackupStateChange whenever a child state is created or removed, and when a
		/// tracked schedule is modified; exposed as OnBackupStateChanged.
		/// </summary>
		private readonly Subject<BackupStateChange> _backupStateChanged;
		/// <summary>
		/// Guards ScheduledBackupTransferStates, a plain Dictionary touched from task pool
		/// callbacks; OneTimeBackupTransferState is read and replaced without it.
		/// </summary>
		private readonly object _scheduledBackupsLock;

		private AggregatedBackupTransferState _aggregatedBackupTransferState;
		/// <summary>
		/// Backs ScheduledBackupsPaused, which only EvaluateState sets; it stays false until the
		/// first evaluation.
		/// </summary>
		private bool _scheduledBackupsPaused;

		public GlobalBackupTransferState(IManualUploadDatabase db, IObservable<ICloudDriveEvent> cloudDriveEvents,
			IObservable<ITransferEvent> transferEvents, TickTockTimer timer, IAppSettings appSettings, ISchedulers schedulers,
			IWorkersStateMachine workersStateMachine, ISchedulesManager schedulesManager, ILogger logger) : base(cloudDriveEvents,
			transferEvents, timer, appSettings, schedulers, workersStateMachine, logger)
		{
			if (db == null)
			{
				throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");
			}

			if (cloudDriveEvents == null)
			{
				throw new ArgumentNullException(nameof(cloudDriveEvents), "[NullGuard] cloudDriveEvents is null.");
			}

			if (transferEvents == null)
			{
				throw new ArgumentNullException(nameof(transferEvents), "[NullGuard] transferEvents is null.");
			}

			if (timer == null)
			{
				throw new ArgumentNullException(nameof(timer), "[NullGuard] timer is null.");
			}

			if (appSettings == null)
			{
				throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
			}

			if (schedulers == null)
			{
				throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");
			}

			if (workersStateMachine == null)
			{
				throw new ArgumentNullException(nameof(workersStateMachine), "[NullGuard] workersStateMachine is null.");
			}

			if (schedulesManager == null)
			{
				throw new ArgumentNullException(nameof(schedulesManager), "[NullGuard] schedulesManager is null.");
			}

			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
			}

			_scheduledBackupsLock = new object();

			_db = db;
			_schedulesManager = schedulesManager;
			_backupStateChanged = new Subject<BackupStateChange>();
			// Keyed by schedule id; within this class, entries are added only by
			// GetOrCreateBackupTransferState and removed only by RemoveBackupTransferState.
			ScheduledBackupTransferStates = new Dictionary<string, IScheduledBackupTransferState>();
		}

		/// <summary>
		/// Each database row carries a schedule id, a content type, and counts and bytes per
		/// transfer status.
		/// </summary>
		protected override void InternalRefresh()
		{
			// get new stats from the database
			var stats = _db.GetGlobalStats();

			// clear existing stats
			Clear();

			// The global totals sum every row, including rows whose schedule cannot be resolved
			// and that AggregateBackupStat therefore skips. Example: rows A/Image with 3 queued,
			// A/Video with 2 queued and B/Other with 1 queued give 6 queued globally, 5 on A's
			// Stats (3 in PhotoStats, 2 in VideoStats) and 1 on B.
			var newValue = new TransferStatsValue();

			// update the global stats collection
			foreach (var stat in stats)
			{
				AggregateBackupStat(stat);
				newValue.InProgressCount += stat.InProgressCount;
				newValue.QueuedCount += stat.QueuedCount;
				newValue.FailedCount += stat.FailedCount;
				newValue.CompletedCount += stat.CompletedCount;
				newValue.CanceledCount += stat.CanceledCount;
				newValue.SuspendedCount += stat.SuspendedCount;
				newValue.InProgressBytes += stat.InProgressBytes;
				newValue.QueuedBytes += stat.QueuedBytes;
				newValue.FailedBytes += stat.FailedBytes;
				newValue.CompletedBytes += stat.CompletedBytes;
				newValue.CanceledBytes += stat.CanceledBytes;
				newValue.SuspendedBytes += stat.SuspendedBytes;
			}

			// The summed totals reach the global Stats in one call after the loop, not row by row.
			Stats.Update(newValue);
		}

		protected override void InternalWireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents,
			IObservable<ITransferEvent> transferEvent, ISchedulers schedulers, CompositeDisposable scope)
		{
			// User requested a retry of errored uploads, or an upload complete event occurred
			cloudDriveEvents
				.OfType<RetryErroredUploadsIntent>()
				.ToUnit()
				.Merge(transferEvent
					.OfType<UploadStatusEvent>()
					.Where(e => e.Status >= TransferStatus.Completed)
					.Throttle(TimeSpan.FromSeconds(2))
					.ToUnit())
				.ObserveOn(schedulers.TaskpoolScheduler)
				.Subscribe(_ =>
				{
					// Throttle waits for two quiet seconds and passes only the last completion, so
					// a burst of finished uploads causes one refresh; retry intents pass straight
					// through.
					Refresh();
				})
				.WithScope(scope);

			// Scheduled backup was paused or resumed on the server
			cloudDriveEvents
				.OfType<ScheduleChangedEvent>()
				.Where(e => e.ScheduleChangeType == ScheduleChangeType.Modify && e.Record != null)
				.ObserveOn(schedulers.TaskpoolScheduler)
				.Subscribe(e =>
				{
					// Only schedules that are already tracked are updated; a Modify for an unknown
					// id is dropped without a refresh or a notification.
					lock (_scheduledBackupsLock)
					{
						if (!ScheduledBackupTransferStates.TryGetValue(e.Record.ScheduleId,
							out var scheduledBackupTransferState))
						{
							return;
						}

						// The state takes the new record and gets its own current scan state
						// passed back unchanged.
						scheduledBackupTransferState.RefreshState(e.Record, scheduledBackupTransferState.ScanState);
						Refresh();
						_backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Modify, e.Record.ScheduleId));
					}
				})
				.WithScope(scope);

			// New scheduled backup
			cloudDriveEvents
				.OfType<ScheduleChangedEvent>()
				.Where(e => e.ScheduleChangeType == ScheduleChangeType.Create && e.Record != null)
				.ObserveOn(schedulers.TaskpoolScheduler)
				.Subscribe(e =>
				{
					// A null result means the schedule manager no longer knows the id; otherwise a
					// refresh runs, even when the state already existed.
					if (GetOrCreateBackupTransferState(e.Record?.ScheduleId) != null)
					{
						Refresh();
					}
				})
				.WithScope(scope);

			// Delete scheduled backup
			cloudDriveEvents
				.OfType<ScheduleChangedEvent>()
				.Where(e => e.ScheduleChangeType == ScheduleChangeType.Delete && e.Record != null)
				.ObserveOn(schedulers.TaskpoolScheduler)
				.Subscribe(e =>
				{
					// Removal subtracts the child's totals from the global stats, so EvaluateState
					// can update the flags without a database refresh.
					RemoveBackupTransferState(e.Record?.ScheduleId);
					EvaluateState();
				})
				.WithScope(scope);

			// Schedule request event (the first case of the server saying there's work to do)
			cloudDriveEvents
				.OfType<ScheduleBackupRequestQueueEvent>()
				.ObserveOn(schedulers.TaskpoolScheduler)
				.Subscribe(e =>
				{
					// Only the scan state changes: null is passed for the record, and requests for
					// untracked schedules are ignored rather than creating a state.
					lock (_scheduledBackupsLock)
					{
						if (ScheduledBackupTransferStates.TryGetValue(e.ScanRequest.Record.ScheduleId,
							out var scheduledBackupTransferState))
						{
							scheduledBackupTransferState.RefreshState(null, e.ScanRequest.ScanRequestState);
						}
					}
				})
				.WithScope(scope);
		}

		protected override Type TransferWorkerType => typeof(BackupUploaderWorker);

		public override async Task<IEnumerable<JObject>> CreateReportData()
		{
			// Returns one JObject serialized with the reporter's default serializer from a report
			// model over this whole state.
			var reportModel = new GlobalTransferStateReportModel(XRaySnippetName, this);
			return JObject.FromObject(reportModel, XrayReporter.DefaultJsonSerializer).FromSingle();
		}

		public override void EvaluateState()
		{
			// one time backups
			if (OneTimeBackupTransferState?.Stats == null ||
					OneTimeBackupTransferState.Stats.InProgressCount == 0 &&
					OneTimeBackupTransferState.Stats.QueuedCount == 0 &&
					OneTimeBackupTransferState.Stats.CompletedCount == 0 &&
					OneTimeBackupTransferState.Stats.CanceledCount == 0 &&
					OneTimeBackupTransferState.Stats.SuspendedCount == 0 &&
					OneTimeBackupTransferState.Stats.FailedCount == 0)
			{
				// An absent one-time state, or one whose six counts are all zero, is dropped;
				// removal subtracts its totals and publishes a Delete, and the OneTimeBackups flag
				// is cleared.
				RemoveBackupTransferState("ManualUpload");
				AggregatedBackupTransferState &= ~AggregatedBackupTransferState.OneTimeBackups;
			}
			else
			{
				AggregatedBackupTransferState |= AggregatedBackupTransferState.OneTimeBackups;
				OneTimeBackupTransferState.EvaluateState();
			}

			// scheduled backups
			var scheduledBackupsPaused = true;
			lock (_scheduledBackupsLock)
			{
				if (ScheduledBackupTransferStates.Any())
				{
					AggregatedBackupTransferState |= AggregatedBackupTransferState.ScheduledBackups;
					scheduledBackupsPaused = ScheduledBackupTransferStates.Values.All(s => s.Paused);
					// Each child evaluates its own state while the lock is held.
					ScheduledBackupTransferStates.Values.ForEach(transferState => transferState.EvaluateState());
				}
				else
				{
					AggregatedBackupTransferState &= ~AggregatedBackupTransferState.ScheduledBackups;
				}
			}

			//  call base state evaluation
			base.EvaluateState();

			// The paused flag is published only after the base evaluation and outside the lock.
			ScheduledBackupsPaused = scheduledBackupsPaused;
		}

		public override void Clear()
		{
			// The per-type counters and totals of every child are zeroed before base.Clear;
			// AggregateBackupStat depends on this because it accumulates into these counters.
			OneTimeBackupTransferState?.PhotoStats.Clear();
			OneTimeBackupTransferState?.VideoStats.Clear();
			OneTimeBackupTransferState?.OtherStats.Clear();
			OneTimeBackupTransferState?.Stats.Clear();

			lock (_scheduledBackupsLock)
			{
				foreach (var otherState in ScheduledBackupTransferStates.Values)
				{
					otherState.PhotoStats.Clear();
					otherState.VideoStats.Clear();
					otherState.OtherStats.Clear();
					otherState.Stats.Clear();
				}
			}

			base.Clear();
		}

		[CanBeNull]
		public IBackupTransferState OneTimeBackupTransferState { get; private set; }

		public IDictionary<string, IScheduledBackupTransferState> ScheduledBackupTransferStates { get; }

		/// <summary>
		/// A flags value whose OneTimeBackups and ScheduledBackups bits EvaluateState sets and
		/// clears independently; the setter raises a notification only when the value differs.
		/// </summary>
		public AggregatedBackupTransferState AggregatedBackupTransferState
		{
			get => _aggregatedBackupTransferState;
			private set => this.RaiseAndSetIfChanged(ref _aggregatedBackupTransferState, value);
		}

		public IObservable<BackupStateChange> OnBackupStateChanged => _backupStateChanged;

		public bool ScheduledBackupsPaused
		{
			get => _scheduledBackupsPaused;
			private set => this.RaiseAndSetIfChanged(ref _scheduledBackupsPaused, value);
		}

		/// <summary>
		/// Routes one database row to its child state; rows whose schedule cannot be resolved are
		/// dropped here.
		/// </summary>
		private void AggregateBackupStat(BackupTransferStatsValue stat)
		{
			var transferState = GetOrCreateBackupTransferState(stat.ScheduleId);
			if (transferState == null)
			{
				// This usually the result of a race condition where the record has been deleted by the time we get here.
				return;
			}

			var value = new TransferStatsValue
			{
				InProgressCount = stat.InProgressCount,
				QueuedCount = stat.QueuedCount,
				FailedCount = stat.FailedCount,
				CompletedCount = stat.CompletedCount,
				CanceledCount = stat.CanceledCount,
				SuspendedCount = stat.SuspendedCount,
				InProgressBytes = stat.InProgressBytes,
				QueuedBytes = stat.QueuedBytes,
				FailedBytes = stat.FailedBytes,
				CompletedBytes = stat.CompletedBytes,
				CanceledBytes = stat.CanceledBytes,
				SuspendedBytes = stat.SuspendedBytes
			};

			// Stats gets this row's value alone, before the bucket's earlier rows are added to it.
			// Clear must run first, or the totals carry over from the last refresh.
			transferState.Stats.Add(value);

			// None and Sidecar rows count as other content, and any other unlisted ContentType
			// throws out of the refresh. Example: two Image rows for one schedule with 3 and then
			// 4 completed leave PhotoStats at 3 and then 4 + 3 = 7, because the row value has the
			// current counters added before Update writes it back.
			switch (stat.ContentType)
			{
				case ContentType.Image:
					value.Add(transferState.PhotoStats);
					transferState.PhotoStats.Update(value);
					break;
				case ContentType.Video:
					value.Add(transferState.VideoStats);
					transferState.VideoStats.Update(value);
					break;
				case ContentType.None:
				case ContentType.Sidecar:
				case ContentType.Other:
					value.Add(transferState.OtherStats);
					transferState.OtherStats.Update(value);
					break;
				default:
					throw new ArgumentException($"Stats obtained for unknown ContentType = {stat.ContentType}");
			}
		}

		private IBackupTransferState GetOrCreateBackupTransferState(string scheduleId)
		{
			// The fixed id ManualUpload names the single one-time backup state, which is created
			// without consulting the schedule manager.
			if (scheduleId == "ManualUpload")
			{
				if (OneTimeBackupTransferState != null)
				{
					return OneTimeBackupTransferState;
				}

				OneTimeBackupTransferState = new BackupTransferState();
				// The Create event carries the default id ManualUpload.
				_backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Create));
				return OneTimeBackupTransferState;
			}

			var id = scheduleId;

			if (string.IsNullOrEmpty(id))
			{
				// shouldn't happen; means it was a ContentType.None or ContentType.Sidecar, for which we don't need to do stats anyway
				return null;
			}

			lock (_scheduledBackupsLock)
			{
				if (ScheduledBackupTransferStates.TryGetValue(id, out var scheduledBackupTransferState))
				{
					return scheduledBackupTransferState;
				}

				// The schedule manager is queried while the lock is held, so a concurrent caller
				// for the same id waits and then finds the stored state instead of creating a
				// second one.
				var record = _schedulesManager.GetScheduleRecordById(scheduleId);
				if (record == null)
				{
					// A schedule deleted before its stats arrive yields null, which callers treat
					// as nothing to track.
					return null;
				}

				// The new state is seeded with the record's path, pause flag and error code.
				scheduledBackupTransferState = new ScheduledBackupTransferState(id, PathEx.ObfuscatePath(record.LocalPath),
					record.IsPaused, record.ErrorCode);
				ScheduledBackupTransferStates[id] = scheduledBackupTransferState;
				// Create is published inside the lock, so synchronous subscribers run before
				// another thread can look up or remove the entry.
				_backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Create, id));
				return scheduledBackupTransferState;
			}
		}

		private void RemoveBackupTransferState(string scheduleId)
		{
			if (scheduleId == "ManualUpload")
			{
				if (OneTimeBackupTransferState != null)
				{
					// Subtracting the child's totals keeps the global totals in step without a new
					// database read.
					Stats.Subtract(OneTimeBackupTransferState.Stats);
					OneTimeBackupTransferState?.Dispose();
					OneTimeBackupTransferState = null;
					_backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Delete));
				}

				return;
			}

			var id = scheduleId;

			if (string.IsNullOrEmpty(id))
			{
				// shouldn't happen; means it was a ContentType.None or ContentType.Sidecar, for which we don't need to do stats anyway
				return;
			}

			lock (_scheduledBackupsLock)
			{
				if (ScheduledBackupTransferStates.TryGetValue(id, out var scheduledBackupTransferState))
				{
					Stats.Subtract(scheduledBackupTransferState.Stats);
					scheduledBackupTransferState.Dispose();
					// The child is disposed before its entry leaves the dictionary, and both steps
					// happen inside the lock.
					ScheduledBackupTransferStates.Remove(id);
					_backupStateChanged.OnNext(new BackupStateChange(ScheduleChangeType.Delete, id));
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The notification subject is disposed here, before the base class cleans up.
				_backupStateChanged?.Dispose();
			}

			base.Dispose(disposing);
		}
	}

	public struct BackupStateChange
	{
		/// <summary>
		/// The default id ManualUpload lets one-time backup changes omit the id; an explicit null
		/// is rejected.
		/// </summary>
		public BackupStateChange(ScheduleChangeType changeType, string scheduleId = "ManualUpload")
		{
			if (scheduleId == null)
			{
				throw new ArgumentNullException(nameof(scheduleId), "[NullGuard] scheduleId is null.");
			}

			ChangeType = changeType;
			ScheduleId = scheduleId;
		}

		public ScheduleChangeType ChangeType { get; }

		public string ScheduleId { get; }
	}
}
