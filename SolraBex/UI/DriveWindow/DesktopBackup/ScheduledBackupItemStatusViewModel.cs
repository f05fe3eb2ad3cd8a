/*
 * Turns a scheduled backup's transfer state into the status header, detail text and alert level
 * shown for the item. One subscription merges changes of the global worker state with changes to
 * any property of the schedule's state and starts with an initial tick. Each tick recomputes the
 * status and enables the pause button and menu item only while neither the workers nor the
 * schedule are paused. Status is chosen by a priority chain: a schedule error first, then the
 * paused cases, then the transfer state.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
	public sealed class ScheduledBackupItemStatusViewModel : BackupItemStatusViewModel
	{
		/// <summary>
		/// Kept only so Dispose can end the merged subscription.
		/// </summary>
		private readonly IDisposable _otherStateChangedSubscriptions;
		private CompositeDisposable _scope;

		public ScheduledBackupItemStatusViewModel([NotNull] IBackupTransferState state, [NotNull] IAppStatus appStatus)
			: base(state, appStatus)
		{
			// A change of the global worker state or of the schedule's pause or error also
			// refreshes the status, and with it pause and scan-and-upload, offered while the
			// backup runs; the current state is shown at once.
			_otherStateChangedSubscriptions = WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState).ToUnit()
				.Merge(state.ObservableForAnyProperty().ToUnit())
				.StartWith(Unit.Default)
				.Subscribe(_ =>
				{
					// Runs before the cast on the next line, so a state of the wrong type raises
					// the ArgumentException below rather than an invalid cast.
					OnStateChanged(state);
					// The same paused test as in InternalOnStateChanged, inverted.
					var running = !WorkersStateMachine.GlobalState.HasFlag(AggregatedWorkerState.Paused) && !((IScheduledBackupTransferState)state).Paused;
					TogglePauseButton(running);
					EnableMenuItem(running);
				});
		}

		/// <inheritdoc cref="BackupItemStatusViewModel.OnStateChanged"/>
		protected override void OnStateChanged([NotNull] IBackupTransferState state)
		{
			// Alert if the received transfer state is invalid, as a regression of logic may be to blame
			if (!(state is IScheduledBackupTransferState chosenState))
				throw new ArgumentException("Incorrect transfer state type wired for scheduled-backup item");

			// The pattern-matched variable is passed on, so the type is checked once per change.
			InternalOnStateChanged(chosenState);
		}

		/// <summary>
		/// Internal stateful implementation of <see cref="OnStateChanged"/>, that type-checks its arguments
		/// exactly one time.
		/// </summary>
		/// <param name="scheduledBackupTransferState"><see cref="IScheduledBackupTransferState"/></param>
		private void InternalOnStateChanged([NotNull] IScheduledBackupTransferState scheduledBackupTransferState)
		{
			// True when either the global workers are paused or this schedule is paused.
			var errorStateIsActive = WorkersStateMachine.GlobalState.HasFlag(AggregatedWorkerState.Paused) ||
									  scheduledBackupTransferState.Paused;

			// A schedule error outranks every pause and transfer state.
			if (scheduledBackupTransferState.Error != ScheduleError.None)
			{
				Update(scheduledBackupTransferState.Error);
			}
			else if (errorStateIsActive && scheduledBackupTransferState.State.HasFlag(AggregatedTransferState.Failed))
			{
				// The paused header gets a failure count as detail; a count of 1 picks the
				// singular format and 3 the plural.
				Update(Strings.clouddrive_desktop_statuswindow_scheduletab_paused, string.Format(scheduledBackupTransferState.Stats.FailedCount == 1 ? Strings.clouddrive_desktop_singular_errorsformat : Strings.clouddrive_desktop_plural_errorsformat, scheduledBackupTransferState.Stats.FailedCount), BackupStatusAlertLevel.Normal);
			}
			else if (errorStateIsActive)
			{
				// Every paused case not caught above ends here, so the branches below run only
				// while not paused.
				Update(Strings.clouddrive_desktop_statuswindow_scheduletab_paused, null, BackupStatusAlertLevel.Normal);
			}
			else if (!errorStateIsActive && scheduledBackupTransferState.State == AggregatedTransferState.Completed)
			{
				// Only the exact Completed value matches; the states with failures are handled
				// next.
				Update(Strings.clouddrive_desktop_statuspopup_backupcomplete, null, BackupStatusAlertLevel.Success);
			}
			else if (!errorStateIsActive &&
					(scheduledBackupTransferState.State == AggregatedTransferState.CompletedWithFailures ||
					 scheduledBackupTransferState.State == AggregatedTransferState.Failed))
			{
				// The failure count becomes the header at Error level, with no detail.
				Update(string.Format(scheduledBackupTransferState.Stats.FailedCount == 1 ? Strings.clouddrive_desktop_singular_errorsformat : Strings.clouddrive_desktop_plural_errorsformat, scheduledBackupTransferState.Stats.FailedCount), null, BackupStatusAlertLevel.Error);
			}
			else if (!errorStateIsActive && scheduledBackupTransferState.State == AggregatedTransferState.InProgress)
			{
				Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading, null, BackupStatusAlertLevel.Info);
			}
			else if (!errorStateIsActive && scheduledBackupTransferState.State == AggregatedTransferState.InProgressWithFailures)
			{
				// Same uploading header as the branch above, with the failure count added as
				// detail.
				Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading, string.Format(scheduledBackupTransferState.Stats.FailedCount == 1 ? Strings.clouddrive_desktop_singular_errorsformat : Strings.clouddrive_desktop_plural_errorsformat, scheduledBackupTransferState.Stats.FailedCount), BackupStatusAlertLevel.Info);
			}
			else if (scheduledBackupTransferState.State == AggregatedTransferState.Preparing)
			{
				// Reached only when not paused, because every paused case is caught earlier.
				Update(Strings.clouddrive_desktop_contextmenu_message_getchanges, null, BackupStatusAlertLevel.Info);
			}
			else if (scheduledBackupTransferState.State == AggregatedTransferState.Unknown)
			{
				// Clears the text. Any state not matched by this chain leaves the previous status
				// unchanged.
				Update(string.Empty, null, BackupStatusAlertLevel.Normal);
			}
		}

		/// <summary>
		/// Handle a new <see cref="ScheduleError">error</see>.
		/// </summary>
		/// <param name="error">The error experienced by the system.</param>
		private void Update(ScheduleError error)
		{
			// The caller passes only values other than None; each known error maps to a header, a
			// detail and Error level.
			switch (error)
			{
				case ScheduleError.LocalFolderNotFound:
					Update(Strings.clouddrive_desktop_scheduleerror_foldermissing_header, Strings.clouddrive_desktop_scheduleerror_foldermissing_text, BackupStatusAlertLevel.Error);
					break;

				case ScheduleError.DestinationNodeNotAvailable:
					Update(Strings.clouddrive_desktop_scheduleerror_destinationmissing_header, Strings.clouddrive_desktop_scheduleerror_destinationmissing_text, BackupStatusAlertLevel.Error);
					break;

				case ScheduleError.ExternalDriveMissing:
					// A missing external drive shows the paused string as its detail.
					Update(Strings.clouddrive_desktop_backupitem_disconnected, Strings.clouddrive_desktop_statuswindow_scheduletab_paused, BackupStatusAlertLevel.Error);
					break;

				case ScheduleError.NameConflict:
					Update(Strings.clouddrive_desktop_scheduleerror_nameconflict_header, Strings.clouddrive_desktop_scheduleerror_nameconflict_text, BackupStatusAlertLevel.Error);
					break;

				default:
					// Values not handled here, None included, throw.
					throw new ArgumentOutOfRangeException($"Unhandled Schedule-Error: {error}");
			}
		}

		/// <inheritdoc cref="ReactiveLiteObject.Dispose(bool)"/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_otherStateChangedSubscriptions?.Dispose();
				_scope?.Dispose();
			}
			_scope = null;
			base.Dispose(disposing);
		}
	}
}
