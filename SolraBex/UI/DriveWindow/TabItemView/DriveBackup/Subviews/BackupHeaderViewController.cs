/*
 * Builds the backup screen's header bar and connects it to the backup view model. Button clicks
 * either run the view model's add command or publish a pause or resume intent to the app event
 * service. State changes from the global transfer state and the worker state machine come back to
 * update the pause/resume button's toggle, label and enabled state. Every subscription goes into
 * one CompositeDisposable, which Dispose releases before the view.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using AppKit;
using ReactiveUI;
using NullGuard;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    public class BackupHeaderViewController : NSViewController
    {
        /// <summary>
        /// Holds every subscription made in WireEvents; it is set to null after disposal, so a
        /// second Dispose call skips it through the null-conditional.
        /// </summary>
        CompositeDisposable _scope;
        readonly BackupScreenViewModel _viewModel;

        public BackupHeaderView View { get; }

        public BackupHeaderViewController([AllowNull] BackupScreenViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

            View = new BackupHeaderView();
            // Points the controller's own View at the same typed instance that the shadowing View
            // property exposes, so both return one view.
            base.View = View;

            _scope = new CompositeDisposable();
            _viewModel = viewModel;

            // Must run last, because the subscriptions read View and are added to _scope; both are
            // assigned just above.
            WireEvents();
        }

        void WireEvents()
        {
            View.AddBackupButtonClicked.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _viewModel.AddScheduledBackupCommand.Execute(null))
                .WithScope(_scope);

            View.PauseResumeButtonClicked.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // The choice uses ScheduledBackupsPaused at click time: if paused, a resume
                    // intent is published, otherwise a pause intent; the label is not changed here
                    // but by the subscription below once state changes.
                    if (_viewModel.GlobalBackupTransferState.ScheduledBackupsPaused)
                    {
                        App.EventService.Publish(new ResumeAllBackupsIntent());
                    }
                    else
                    {
                        App.EventService.Publish(new PauseAllBackupsIntent());
                    }
                })
                .WithScope(_scope);

            // Passes true to ToggleButton only while the aggregated transfer state includes the
            // ScheduledBackups flag.
            _viewModel.GlobalBackupTransferState
                      .ObservableForPropertyValue(state => state.AggregatedBackupTransferState)
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(transferState => View.ToggleButton(transferState.HasFlag(AggregatedBackupTransferState.ScheduledBackups)))
                      .WithScope(_scope);

            // Both property streams are turned into Unit and merged, so a change to either one
            // re-evaluates the button; the handler then reads the current values of both instead
            // of the emitted value.
            _viewModel.WorkersStateMachine.ObservableForPropertyValue(wsm => wsm.GlobalState)
                      .ToUnit()
                      .Merge(_viewModel.GlobalBackupTransferState.ObservableForPropertyValue(state => state.ScheduledBackupsPaused).ToUnit())
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(_ =>
                      {
                          AggregatedWorkerState globalState = _viewModel.WorkersStateMachine.GlobalState;
                          bool paused = _viewModel.GlobalBackupTransferState.ScheduledBackupsPaused;

                          // The worker Paused flag takes precedence: the label reads resume even
                          // when ScheduledBackupsPaused is false.
                          if (globalState.HasFlag(AggregatedWorkerState.Paused))
                          {
                              View.UpdateButtonText(Strings.clouddrive_desktop_backupscreen_resumeallbackups);
                          }
                          else
                          {
                              View.UpdateButtonText(paused
                                                        ? Strings.clouddrive_desktop_backupscreen_resumeallbackups
                                                        : Strings.clouddrive_desktop_backupscreen_pauseallbackups);
                          }

                          // Enabling depends only on the Running flag; for example, a state with
                          // Paused but not Running shows the resume label on a disabled button.
                          View.EnableButton(globalState.HasFlag(AggregatedWorkerState.Running));
                      })
                      .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions are disposed before the view, so no callback reaches a disposed
                // view.
                _scope?.Dispose();
                View?.Dispose();
            }

            _scope = null;

            base.Dispose(disposing);
        }
    }
}
