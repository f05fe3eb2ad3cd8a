/*
 * Shows three stacked status rows (backup, download and sync), each drawn from its transfer-state
 * view model, and redraws all three whenever one of the watched transfer counters changes.
 * Initialize builds a vertical stack view inside this view, adds the rows and draws them once,
 * then WireEvents subscribes to the counters. ReloadRows also hides the download and sync rows
 * while their totals are zero, while the backup row always stays visible. The subscription is kept
 * in _scope, which Dispose ends.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using NullGuard;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.StatusPopup.Widgets;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class StatsTableView : NSView
    {
        private readonly StatusPopupViewModel _statusPopupViewModel;

        /// <summary>
        /// Each row is created once and then refreshed in place by ReloadRows; the rows are never
        /// replaced.
        /// </summary>
        private BackupStateRowView _backupRowView;
        private DownloadStateRowView _downloadRowView;
        private SyncStateRowView _syncRowView;

        private NSStackView _stackView;

        /// <summary>
        /// Holds the counter subscription, so Dispose can end it.
        /// </summary>
        private CompositeDisposable _scope;        

        public StatsTableView([AllowNull] StatusPopupViewModel statusPopupViewModel)
        {
            if (statusPopupViewModel == null) throw new ArgumentNullException(nameof(statusPopupViewModel));

            _statusPopupViewModel = statusPopupViewModel;
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;            

            _stackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_stackView),
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0,
                EdgeInsets = new NSEdgeInsets()
            };
            AddSubview(_stackView);

            // The constraints from FillingView are added to this view, which owns them.
            AddConstraints(_stackView.FillingView(this));

            _backupRowView = new BackupStateRowView(nameof(_backupRowView));
            _downloadRowView = new DownloadStateRowView(nameof(_downloadRowView));
            _syncRowView = new SyncStateRowView(nameof(_syncRowView));

            // Each row gets a height constraint of 50 from WithHeight, added on this view.
            AddConstraints(new[]
            {
                _backupRowView.WithHeight(50),
                _downloadRowView.WithHeight(50),
                _syncRowView.WithHeight(50)
            });            

            // NSStackView detaches hidden views by default, so a row that ReloadRows hides gives
            // up its space instead of leaving a gap.
            _stackView.SetViews(new NSView[]
            {
                _backupRowView,
                _downloadRowView,
                _syncRowView
            }, NSStackViewGravity.Top);

            // can't do this before the view is added or constraints are set
            ReloadRows();

            // Subscribes only after the first draw, so the rows already show content before any
            // counter changes.
            WireEvents();
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            var backupGlobalTransferStats = _statusPopupViewModel.BackupStateRowViewModel.GlobalState.Stats;
            var downloadGlobalTransferStats = _statusPopupViewModel.DownloadStateRowViewModel.GlobalState.Stats;
            var syncGlobalTransferStats = _statusPopupViewModel.SyncStateRowViewModel.GlobalState.Stats;

            // CombineLatest emits nothing until every one of the thirteen sources has produced at
            // least one value. After that, a change in any single counter triggers a redraw. The
            // backup row also watches SuspendedCount, which the other two rows do not.
            Observable.CombineLatest(new[]
                {
                    backupGlobalTransferStats.ObservableForPropertyValue(x => x.InProgressCount),
                    backupGlobalTransferStats.ObservableForPropertyValue(x => x.QueuedCount),
                    backupGlobalTransferStats.ObservableForPropertyValue(x => x.SuspendedCount),
                    backupGlobalTransferStats.ObservableForPropertyValue(x => x.FailedCount),
                    backupGlobalTransferStats.ObservableForPropertyValue(x => x.CompletedCount),
                    downloadGlobalTransferStats.ObservableForPropertyValue(x => x.InProgressCount),
                    downloadGlobalTransferStats.ObservableForPropertyValue(x => x.QueuedCount),
                    downloadGlobalTransferStats.ObservableForPropertyValue(x => x.FailedCount),
                    downloadGlobalTransferStats.ObservableForPropertyValue(x => x.CompletedCount),
                    syncGlobalTransferStats.ObservableForPropertyValue(x => x.InProgressCount),
                    syncGlobalTransferStats.ObservableForPropertyValue(x => x.QueuedCount),
                    syncGlobalTransferStats.ObservableForPropertyValue(x => x.FailedCount),
                    syncGlobalTransferStats.ObservableForPropertyValue(x => x.CompletedCount)
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // The combined values are ignored; ReloadRows reads the current state straight
                    // from the view models.
                    ReloadRows();
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// Refreshes all three rows every time, even when only one row's counter changed.
        /// </summary>
        private void ReloadRows()
        {
            _backupRowView.RefreshView(_statusPopupViewModel.BackupStateRowViewModel);
            _downloadRowView.RefreshView(_statusPopupViewModel.DownloadStateRowViewModel);
            _syncRowView.RefreshView(_statusPopupViewModel.SyncStateRowViewModel);

            // A row whose TotalCount is 0 is hidden; the backup row is never hidden here.
            _downloadRowView.Hidden = _statusPopupViewModel.DownloadStateRowViewModel.GlobalState.Stats.TotalCount == 0;
            _syncRowView.Hidden = _statusPopupViewModel.SyncStateRowViewModel.GlobalState.Stats.TotalCount == 0;
        }

        /// <summary>
        /// Disposing _scope stops further ReloadRows calls before the stack view is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _stackView?.Dispose();
            }

            _scope = null;

            base.Dispose(disposing);
        }
    }
}
