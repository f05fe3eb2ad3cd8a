/*
 * Turns the one-time backup's transfer state into a status line, optional secondary text and an
 * alert level by calling the inherited Update. The base constructor receives the state and app
 * status, and this class adds a subscription to the worker state machine's GlobalState, so pausing
 * or resuming re-runs the same mapping with the state captured at construction. OnStateChanged is
 * the override point; it checks the state's type and hands off to InternalOnStateChanged, which
 * picks the first matching branch in a fixed order. Dispose ends the extra subscription and then
 * calls the base Dispose.
 */
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    /// <summary>
    /// Maps the aggregated transfer state and the global paused flag to the status text for the
    /// one-time backup.
    /// </summary>
    public sealed class OneTimeBackupItemStatusViewModel : BackupItemStatusViewModel
    {
        /// <summary>
        /// Holds only the GlobalState subscription made in the constructor; the transfer state
        /// itself is passed to the base class.
        /// </summary>
        readonly IDisposable _otherStateChangedSubscriptions;

        public OneTimeBackupItemStatusViewModel(IBackupTransferState state, IAppStatus appStatus)
            : base(state, appStatus)
        {
            // A change of the global worker state also refreshes the status; the current state is
            // shown at once.
            _otherStateChangedSubscriptions = WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState)
                .Subscribe(_ => OnStateChanged(state));
            OnStateChanged(state);
        }

        protected override void OnStateChanged(IBackupTransferState state)
        {
            // Only BackupTransferState is accepted here. Any other state type means the item was
            // wired wrongly, so it throws.
            if (!(state is BackupTransferState typedState))
            {
                throw new ArgumentException("Incorrect transfer state type wired for one-time backup item");
            }

            InternalOnStateChanged(typedState);
        }

        void InternalOnStateChanged(BackupTransferState state)
        {
            // Paused takes priority over every transfer state. A failed transfer shows its error
            // count as secondary text, for example 1 gives the singular format and 3 gives the
            // plural.
            var isPaused = WorkersStateMachine.GlobalState.HasFlag(AggregatedWorkerState.Paused);
            // Only the paused and Failed pair keeps the error count, for example 3 failures give
            // the paused title with the plural errors text; paused with any other state drops the
            // secondary text.
            if (isPaused && state.State == AggregatedTransferState.Failed)
            {
                Update(Strings.clouddrive_desktop_statuswindow_scheduletab_paused,
                       string.Format(state.Stats.FailedCount == 1
                                         ? Strings.clouddrive_desktop_singular_errorsformat
                                         : Strings.clouddrive_desktop_plural_errorsformat,
                                     state.Stats.FailedCount));
            }
            else if (isPaused)
            {
                Update(Strings.clouddrive_desktop_statuswindow_scheduletab_paused, null);
            }
            else if (state.State == AggregatedTransferState.Completed)
            {
                // Completed is the only state shown with the Success alert level.
                Update(Strings.clouddrive_desktop_statuspopup_backupcomplete, null, BackupStatusAlertLevel.Success);
            }
            else if (state.State == AggregatedTransferState.CompletedWithFailures || state.State == AggregatedTransferState.Failed)
            {
                // When not paused, both CompletedWithFailures and Failed use the error count as
                // the main text, with no secondary text and the Error level.
                Update(string.Format(state.Stats.FailedCount == 1
                                         ? Strings.clouddrive_desktop_singular_errorsformat
                                         : Strings.clouddrive_desktop_plural_errorsformat,
                                     state.Stats.FailedCount), null, BackupStatusAlertLevel.Error);
            }
            else if (state.State == AggregatedTransferState.InProgress)
            {
                Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading, null);
            }
            else if (state.State == AggregatedTransferState.InProgressWithFailures)
            {
                Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading,
                       string.Format(state.Stats.FailedCount == 1
                                         ? Strings.clouddrive_desktop_singular_errorsformat
                                         : Strings.clouddrive_desktop_plural_errorsformat,
                                     state.Stats.FailedCount), BackupStatusAlertLevel.Error);
            }
            else if (state.State == AggregatedTransferState.Preparing)
            {
                // Preparing shows the get-changes message with no secondary text.
                Update(Strings.clouddrive_desktop_contextmenu_message_getchanges, null);
            }
            else if (state.State == AggregatedTransferState.Unknown)
            {
                // Unknown blanks the status; a state that matches no branch calls no Update, so
                // the previous text stays shown.
                Update(string.Empty, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ending the subscription here stops later pause changes from calling
                // OnStateChanged on this object.
                _otherStateChangedSubscriptions?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
