/*
 * Builds the details pane for a selected one-time backup item and keeps it in step with the view
 * model. The constructor checks that an item is selected and that it is a OneTimeBackupItem. It
 * then creates the view, loads it from the one-time view model and wires reactive subscriptions
 * into one composite scope. Button clicks become intents or a cancel command, changes to any of
 * the item's five stats counters refresh the button flags and the error banner, and loading
 * changes drive the view's loading state. Disposing the controller ends both subscription scopes
 * and then the view.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using AppKit;
using Foundation;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    public class OneTimeBackupDetailsViewController : NSViewController
    {
        /// <summary>
        /// Holds the composite returned by WireEvents; disposing it ends every subscription made
        /// there except the View Errors click handler.
        /// </summary>
        private readonly IDisposable _subscriptions;
        /// <summary>
        /// Scope for the current View Errors click subscription only; it is replaced on each stats
        /// change so that one handler stays attached.
        /// </summary>
        private CompositeDisposable _learnMoreScope;

        public OneTimeBackupDetailsViewController(BackupItemsViewModel backupItemsViewModel)
        {
            if (backupItemsViewModel == null) {
                throw new ArgumentNullException(nameof(backupItemsViewModel),
                    "[NullGuard] backupItemsViewModel is null.");
            }

            if (backupItemsViewModel.SelectedItem is null) {
                throw new InvalidOperationException("Cannot create a details view without an item selected");
            }

            // The pattern match rejects other item types and also binds oneTimeBackupItem, whose
            // ScheduleId and stats are used by WireEvents.
            if (!(backupItemsViewModel.SelectedItem is OneTimeBackupItem oneTimeBackupItem)) {
                throw new InvalidOperationException(
                    "Cannot create a one-time backup details view with the type of backupItem selected");
            }

            // The view must be set and loaded before WireEvents, because the subscriptions read
            // its click observables and call its refresh methods.
            base.View = new OneTimeBackupDetailsView();
            View = base.View as OneTimeBackupDetailsView;
            View.Load(backupItemsViewModel.OneTimeBackupItemsViewModel);
            _subscriptions = WireEvents(backupItemsViewModel, oneTimeBackupItem);
        }

        private IDisposable WireEvents(BackupItemsViewModel backupItemsViewModel,
            OneTimeBackupItem selectedOneTimeBackupItem)
        {
            var rootScope = new CompositeDisposable();

            // Null-conditional access skips the subscription when the view exposes no observable;
            // the retry intent is bound to the schedule of the item captured at construction, not
            // to later selections.
            View.OnRetryFailedClick?.ObserveOn(RxApp.MainThreadScheduler)
                .PublishIntent(() => new RetryErroredUploadsIntent(selectedOneTimeBackupItem.ScheduleId))
                .WithScope(rootScope);


            View.OnClearHistoryClick?.ObserveOn(RxApp.MainThreadScheduler)
                .PublishIntent(() => new ClearCompletedUploadsIntent())
                .WithScope(rootScope);

            // The cancel command is resolved through CreateCommand on each click, and nothing runs
            // if that returns null.
            View.OnCancelClick?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => {
                    var cancelCommand = UIExtensions.CreateCommand<CancelManualUploadsCommand>();
                    cancelCommand?.Execute(null);
                })
                .WithScope(rootScope);

            // A change in any of the five counters recomputes all three flags from current values,
            // so the result does not depend on which counter fired.
            Observable.Merge(selectedOneTimeBackupItem.State.Stats.ObservableForPropertyValue(x => x.QueuedCount),
                    selectedOneTimeBackupItem.State.Stats.ObservableForPropertyValue(x => x.InProgressCount),
                    selectedOneTimeBackupItem.State.Stats.ObservableForPropertyValue(x => x.CompletedCount),
                    selectedOneTimeBackupItem.State.Stats.ObservableForPropertyValue(x => x.CanceledCount),
                    selectedOneTimeBackupItem.State.Stats.ObservableForPropertyValue(x => x.FailedCount))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => {
                    // Example: Queued 2 and InProgress 0 make this flag true; Completed 0 and
                    // Canceled 0 make the third flag false; Failed 1 makes the retry flag true.
                    var showClearHistoryButton = ((selectedOneTimeBackupItem.State.Stats.QueuedCount +
                                                   selectedOneTimeBackupItem.State.Stats.InProgressCount) > 0);
                    var showRetryFailedButton = selectedOneTimeBackupItem.State.Stats.FailedCount > 0;
                    var showCancelButton = (selectedOneTimeBackupItem.State.Stats.CompletedCount +
                                            selectedOneTimeBackupItem.State.Stats.CanceledCount) > 0;

                    View.RefreshButtons(showRetryFailedButton, showClearHistoryButton, showCancelButton);

                    // Disposing the previous scope before subscribing again keeps View Errors from
                    // running the command once for every earlier stats change.
                    _learnMoreScope?.Dispose();
                    _learnMoreScope = new CompositeDisposable();

                    var oneTimeBackupVm = backupItemsViewModel.OneTimeBackupItemsViewModel;
                    var numErrors = oneTimeBackupVm.ErrorCount;

                    // The banner depends on the view model's ErrorCount, not on FailedCount, so it
                    // is decided separately from the retry flag.
                    if (numErrors > 0) {
                        View.AddErrorBanner(oneTimeBackupVm.ErrorBannerMessage);
                        View.OnViewErrorsClicked?.ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(unit => {
                                oneTimeBackupVm.ShowBackupErrorWindowCommand.Execute(null);
                            }).WithScope(_learnMoreScope);
                        return;
                    }

                    // Reached only when ErrorCount is zero or less, so the banner is removed once
                    // errors clear.
                    View.RemoveErrorBanner();
                })
                .WithScope(rootScope);

            // Each TransferItemsLoading value is passed straight to RefreshLoading on the main
            // thread.
            backupItemsViewModel.OneTimeBackupItemsViewModel
                .ObservableForPropertyValue(x => x.TransferItemsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.RefreshLoading)
                .WithScope(rootScope);

            return rootScope;
        }


        /// <summary>
        /// Hides NSViewController.View with the typed view and is assigned once, in the
        /// constructor.
        /// </summary>
        public new OneTimeBackupDetailsView View { get; }

        /// <summary>
        /// Subscriptions are disposed before the view, so no later event is delivered to a disposed
        /// view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                _subscriptions?.Dispose();
                _learnMoreScope?.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
