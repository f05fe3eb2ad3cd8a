/*
 * Builds the details pane for a selected scheduled backup item and binds it to the
 * scheduled-backup view model. The constructor validates the selection, creates the view, loads
 * its subviews and shows it as loading. It also creates _scope before WireEvents adds
 * subscriptions to it. Clicks publish a retry intent or toggle the display mode. Changes to
 * loading state, node list, display mode and selected node refresh the table, drill-down state and
 * navigation, while FailedCount changes refresh the retry button and the error banner. Dispose
 * releases the main scope, the banner click scope and the view.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Commands;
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
    public class ScheduledBackupDetailsViewController : NSViewController
    {
        /// <summary>
        /// Created in the constructor before WireEvents, which attaches every subscription here and
        /// returns this same instance.
        /// </summary>
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// Holds only the current View Errors click subscription and is recreated on each
        /// FailedCount change.
        /// </summary>
        private CompositeDisposable _learnMoreScope;

        public ScheduledBackupDetailsViewController(BackupItemsViewModel backupItemsViewModel)
        {
            if (backupItemsViewModel == null) {
                throw new ArgumentNullException(nameof(backupItemsViewModel),
                    "[NullGuard] backupItemsViewModel is null.");
            }

            if (backupItemsViewModel.SelectedItem is null) {
                throw new InvalidOperationException("Cannot create a details view without an item selected");
            }

            if (!(backupItemsViewModel.SelectedItem is ScheduledBackupItem scheduledBackupItem)) {
                throw new InvalidOperationException(
                    "Cannot create a scheduled backup details view with the type of backupItem selected");
            }

            base.View = new ScheduledBackupDetailsView();
            View = base.View as ScheduledBackupDetailsView;
            View.LoadSubviews(backupItemsViewModel.ScheduledBackupItemsViewModel);
            // The view starts in the loading state; the table is refreshed once IsLoading or a
            // non-null DisplayNodes notifies.
            View.RefreshLoading(true);
            // Must exist before WireEvents runs, since every subscription is attached to it.
            _scope = new CompositeDisposable();
            WireEvents(backupItemsViewModel.ScheduledBackupItemsViewModel, scheduledBackupItem);
        }

        private IDisposable WireEvents(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel,
            IBackupItem selectedBackupItem)
        {
            // The selected item, and therefore its ScheduleId, is captured at construction; the
            // null-conditional yields a null ScheduleId if the item is null.
            View.OnRetryFailedClicked?.ObserveOn(RxApp.MainThreadScheduler)
                .PublishIntent(() => new RetryErroredUploadsIntent(selectedBackupItem?.ScheduleId))
                .WithScope(_scope);

            View.OnDrillDownButtonClicked?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => {
                    // Toggle: DrillDown becomes List, and any other mode becomes DrillDown.
                    var newDisplayMode =
                        scheduledBackupItemsViewModel.DisplayMode == BackupItemsDisplayMode.DrillDown
                            ? BackupItemsDisplayMode.List
                            : BackupItemsDisplayMode.DrillDown;
                    scheduledBackupItemsViewModel.ChangeDisplayModeCommand.Execute(newDisplayMode);
                })
                .WithScope(_scope);

            // Both sources are reduced to Unit so that either one triggers a full table refresh
            // from the view model; null node lists are filtered out, but every IsLoading change
            // refreshes.
            Observable.Merge(
                    scheduledBackupItemsViewModel.ObservableForPropertyValue(x => x.IsLoading).ToUnit(),
                    scheduledBackupItemsViewModel.ObservableForPropertyValue(x => x.DisplayNodes)
                        .Where(displayNodes => displayNodes != null).ToUnit())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => View.RefreshTable(scheduledBackupItemsViewModel))
                .WithScope(_scope);

            // Only FailedCount is watched, so the banner, which reads ErrorCount, is rechecked
            // only when the failed count changes.
            selectedBackupItem?.State.Stats.ObservableForPropertyValue(x => x.FailedCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(failedCount => {
                    View.RefreshButtons(failedCount > 0);

                    // Replacing the scope keeps at most one View Errors click handler attached.
                    _learnMoreScope?.Dispose();
                    _learnMoreScope = new CompositeDisposable();
                    var numErrors = scheduledBackupItemsViewModel.ErrorCount;

                    if (numErrors > 0) {
                        View.AddErrorBanner(scheduledBackupItemsViewModel.ErrorBannerMessage);
                        View.OnViewErrorsClicked?.ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => {
                                scheduledBackupItemsViewModel.ShowBackupErrorWindowCommand.Execute(null);
                            }).WithScope(_learnMoreScope);
                        return;
                    }

                    // Runs when ErrorCount is zero or less.
                    View.RemoveErrorBanner();
                }).WithScope(_scope);

            scheduledBackupItemsViewModel.ObservableForPropertyValue(x => x.DisplayMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.RefreshDrillDownMode)
                .WithScope(_scope);

            // Navigation is rebuilt with the current NavigationCommand each time SelectedNode
            // changes.
            scheduledBackupItemsViewModel.ObservableForPropertyValue(x => x.SelectedNode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(selectedNode =>
                    View.RefreshNavigation(selectedNode, scheduledBackupItemsViewModel.NavigationCommand))
                .WithScope(_scope);


            return _scope;
        }

        public new ScheduledBackupDetailsView View { get; }

        /// <summary>
        /// Subscriptions end before the view is disposed, so no refresh reaches a disposed view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                _scope?.Dispose();
                _learnMoreScope?.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
