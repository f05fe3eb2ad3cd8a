/*
 * A header-less, single-column table that shows one ScheduledBackupItemView per item in the view
 * model's ScheduledBackupItems. A private data source holds the current list and reports its
 * count. A private delegate reads that same list to build row and cell views, with a fixed height
 * and no selection. WireEvents follows both a replacement of the list property and changes inside
 * each list. Every change swaps the data source's list, reloads, and refits the column on the main
 * thread. Mouse overrides and first-responder validation stop the table's own click handling, and
 * Dispose ends the subscriptions before the data source and delegate.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    using AppKit;
    using DesktopBackup;
    using Foundation;
    using CloudDrive.Helpers;
    using JetBrains.Annotations;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using CoreGraphics;
    using ReactiveUI;
    using UI.Controls.TableControls;
    using UI.Helpers;
    using UI.Utilities;
    using Unit = System.Reactive.Unit;

    /// <inheritdoc />
    /// <summary>
    /// Table that serves as a list of backupItems rows.
    /// </summary>
    public class BackupItemsTableView : NSTableView
    {
        /// <summary>
        /// Reuse identifier for row views in CoreGetRowView. The cell identifier below doubles as
        /// the only column's identifier, which GetViewForItem passes to MakeView.
        /// </summary>
        private const string BackupTableRowIdentifier = "ScheduledBackupTableRowIdentifier";

        private const string BackupTableCellIdentifier = "ScheduledBackupTableCellIdentifier";

        /// <summary>
        /// Holds everything WireEvents subscribed: the list-property subscription plus one
        /// CollectionChanged subscription per list seen.
        /// </summary>
        private readonly IDisposable _subscriptions;

        private BackupItemsTableViewDataSource _backupItemsTableViewDataSource;

        private BackupItemsTableViewDelegate _backupItemsTableViewDelegate;

        public BackupItemsTableView(BackupItemsViewModel backupItemsViewModel)
        {
            if (backupItemsViewModel == null)
            {
                throw new ArgumentNullException(nameof(backupItemsViewModel));
            }

            this.Initialize(backupItemsViewModel);
            this._subscriptions = this.WireEvents(backupItemsViewModel);
        }

        private void Initialize(BackupItemsViewModel backupItemsViewModel)
        {
            this.AllowsColumnResizing = true;
            this.AllowsColumnReordering = false;
            // Zero spacing makes rows touch, so the alternating row backgrounds form continuous
            // bands.
            this.IntercellSpacing = CGSize.Empty;

            // The delegate is given this same data source instance and reads its Data for each
            // row, so counts and views always come from one list.
            this.DataSource = this._backupItemsTableViewDataSource = new BackupItemsTableViewDataSource(backupItemsViewModel.ScheduledBackupItems);
            this.Delegate = this._backupItemsTableViewDelegate = new BackupItemsTableViewDelegate(this._backupItemsTableViewDataSource, backupItemsViewModel);

            // Style is set only when IsBigSur reports true; otherwise the table keeps its default
            // style.
            if (UIExtensions.IsBigSur())
            {
                this.Style = NSTableViewStyle.Plain;
            }

            // Width is taken from the frame at construction time. SizeLastColumnToFit after each
            // reload stretches the column to the table's width.
            var column = new NSTableColumn(BackupTableCellIdentifier) { Width = this.Frame.Width };

            this.AddColumn(column);
        }

        private IDisposable WireEvents(BackupItemsViewModel backupItemsViewModel)
        {
            this._subscriptions?.Dispose();

            // Disposing this scope ends the outer property subscription and every inner collection
            // subscription added to it.
            var scope = new CompositeDisposable();

            // This is required for when the ViewModel is initialized AND a new list is created (when the authorization policy changes)
            var policyChangedEventHandler = backupItemsViewModel
                .ObservableForPropertyValue(x => x.ScheduledBackupItems)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(items =>
                {
                    // This runs for each new list value, including the one present at
                    // subscription. The data source takes the new list, the table reloads, and the
                    // column is refit before that list's CollectionChanged is followed.
                    this._backupItemsTableViewDataSource?.Refresh(items);
                    this.ReloadData();
                    this.SizeLastColumnToFit();

                    // This is required if the existing list is modified
                    var policyChangedUpdateEventHandler = Observable
                        .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h => items.CollectionChanged += h, h => items.CollectionChanged -= h)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ =>
                        {
                            // Reads the view model's current list rather than the captured items,
                            // so the data source ends up on whatever list the property holds at
                            // that moment.
                            this._backupItemsTableViewDataSource?.Refresh(backupItemsViewModel.ScheduledBackupItems);
                            this.ReloadData();
                            this.SizeLastColumnToFit();
                        });

                    // Inner subscriptions join the same scope, so every list ever seen stays
                    // observed until the table is disposed.
                    scope.Add(policyChangedUpdateEventHandler);
                });

            scope.Add(policyChangedEventHandler);

            return scope;
        }

        /// <summary>
        /// Overriden to prevent default select-focused behaviour of a tableView when clicking in the whitespace.
        /// </summary>
        /// <param name="theEvent">Click event</param>
        public override void MouseDown(NSEvent theEvent)
        {
            // The base is never called, so NSTableView's own press handling, including row
            // selection, does not run for events sent to the table; only the null check remains.
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }
        }

        /// <summary>
        /// Overriden to prevent default select-focused behaviour of a tableView when clicking in the whitespace.
        /// </summary>
        /// <param name="theEvent">Click event</param>
        public override void MouseUp(NSEvent theEvent)
        {
            // As with MouseDown, the base is skipped, so the table does nothing on release.
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }
        }

        /// <summary>
        /// Overridden to validate the first responder against the enclosing backup item view on a left mouse down.
        /// </summary>
        /// <param name="responder">Responder (NSView in this case).</param>
        /// <param name="forEvent">The event that proposes the responder.</param>
        /// <returns>bool</returns>
        public override bool ValidateProposedFirstResponder(NSResponder responder, NSEvent forEvent)
        {
            if (responder == null)
            {
                throw new ArgumentNullException(nameof(responder));
            }

            if (forEvent == null)
            {
                throw new ArgumentNullException(nameof(forEvent));
            }

            // Only left mouse down is redirected. For example, a label nested in a BackupItemView
            // makes the walk stop at that BackupItemView, which is then validated instead. Other
            // events pass the original responder unchanged.
            if (forEvent.Type == NSEventType.LeftMouseDown)
            {
                // Walk up the responder chain until a responder without a next responder or a backup item view is reached.
                while (responder != null && responder.NextResponder != null && !(responder is ItemViews.BackupItemView))
                {
                    responder = responder.NextResponder;
                }
            }

            return base.ValidateProposedFirstResponder(responder, forEvent);
        }

        /// <summary>
        /// A null header view means no column header row is drawn.
        /// </summary>
        public override NSTableHeaderView HeaderView => null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._subscriptions?.Dispose();

                // Subscriptions are disposed first, so no pending collection change can call
                // Refresh on a data source that is already disposed.
                this._backupItemsTableViewDataSource?.Dispose();
                this._backupItemsTableViewDelegate?.Dispose();
            }

            this._backupItemsTableViewDataSource = null;
            this._backupItemsTableViewDelegate = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Class that serves as the datasource (data) for the BackupItemsTableView.
        /// </summary>
        private sealed class BackupItemsTableViewDataSource : NSTableViewDataSource
        {
            /// <summary>
            /// Refresh replaces this reference with the view model's list, so the row count and
            /// delegate always read the list the view model currently holds.
            /// </summary>
            public ObservableCollection<ScheduledBackupItem> Data { get; private set; }

            public BackupItemsTableViewDataSource(ObservableCollection<ScheduledBackupItem> items)
            {
                this.Data = items;
            }

            public void Refresh(ObservableCollection<ScheduledBackupItem> newItems)
            {
                this.Data = newItems;
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                // For example, three items give rows 0 to 2.
                return this.Data.Count;
            }
        }

        private class BackupItemsTableViewDelegate : NSTableViewDelegate
        {
            private readonly BackupItemsTableViewDataSource _backupItemsSource;

            private readonly BackupItemsViewModel _backupItemsViewModel;

            /// <summary>
            /// Every row is 60 points high, whatever the item.
            /// </summary>
            private readonly nfloat DefaultRowHeight = 60f;

            public BackupItemsTableViewDelegate(BackupItemsTableViewDataSource backupItemsSource, BackupItemsViewModel backupItemsViewModel)
            {
                this._backupItemsSource = backupItemsSource;
                this._backupItemsViewModel = backupItemsViewModel;
            }

            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                // A row view registered under the row identifier is reused when one is available.
                // Otherwise a new TableRowView gets that identifier so later MakeView calls can
                // reuse it.
                if (!(tableView.MakeView(BackupItemsTableView.BackupTableRowIdentifier, this) is TableRowView rowView))
                {
                    rowView = new TableRowView { Identifier = BackupItemsTableView.BackupTableRowIdentifier };
                }

                return rowView;
            }

            [CanBeNull]
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                if (tableColumn == null)
                {
                    throw new ArgumentNullException(nameof(tableColumn));
                }

                ScheduledBackupItem backupItem;
                ItemViews.ScheduledBackupItemView backupItemView;

                try
                {
                    // A row past the end, such as row 5 when Data holds 3 items, hits the catch
                    // and gives null, as does a null item.
                    backupItem = this._backupItemsSource.Data[(int)row];
                    if (backupItem == null)
                    {
                        return null;
                    }
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
                {
                    return null;
                }

                // The cell view is reused by the column's identifier, which is the cell identifier
                // constant. A new view carries the same identifier so it can be reused later.
                backupItemView = tableView.MakeView(tableColumn.Identifier, this) as ItemViews.ScheduledBackupItemView;
                if (backupItemView == null)
                {
                    backupItemView = new ItemViews.ScheduledBackupItemView { Identifier = tableColumn.Identifier };
                }

                // The lambda captures this row's item, so selecting the view runs
                // SelectBackupCommand for the item bound here. Even rows get TabContentBackground
                // and odd rows WhiteButtonColor, so rows 0, 1, 2 alternate starting with
                // TabContentBackground.
                backupItemView.SetContext(backupItem, () => this._backupItemsViewModel.SelectBackupCommand?.Execute(backupItem), this._backupItemsViewModel.GlobalBackupTransferState, row % 2 == 0 ? UIExtensions.TabContentBackground : UIExtensions.WhiteButtonColor);

                return backupItemView;
            }

            public override nfloat GetRowHeight(NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                return this.DefaultRowHeight;
            }

            public override bool ShouldSelectRow(NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                // Rows are never selectable. Together with the column rule below, the table never
                // shows a selection.
                return false;
            }

            public override bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                if (tableColumn == null)
                {
                    throw new ArgumentNullException(nameof(tableColumn));
                }

                return false;
            }
        }
    }
}
