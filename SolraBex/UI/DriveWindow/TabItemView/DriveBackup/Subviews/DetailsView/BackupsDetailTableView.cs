/*
 * Shows backup transfer items in a macOS table with name, last-updated and status columns, and
 * lets the user filter them by transfer status from a pop-up menu opened from the status column
 * header. The table is built over a scheduled backup view model, a one-time backup view model, or
 * neither. Row clicks go to the scheduled model's navigation command. Picking a filter rebuilds
 * the data source, under the supplied view model's lock when there is one. A nested delegate
 * builds each cell, decides which rows are selectable, shows a filter-specific message when the
 * list is empty, and turns the status-cell link into either a re-queue command or a published
 * intent.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    public class BackupsDetailTableView<TDisplayItem> : BaseTransferItemsTableView<TDisplayItem> where TDisplayItem : IDisplayItem
    {
        /// <summary>
        /// These identifiers link each column made in CreateTableColumns to its branch in
        /// GetViewForTransferItem and tag new cells so they can be recycled; any other identifier
        /// throws there.
        /// </summary>
        private const string NameColumnIdentifier = "NameColumn";
        private const string LastUpdatedColumnIdentifier = "LastUpdatedColumn";
        private const string StatusColumnIdentifier = "StatusColumn";

        private readonly NSMenu _transferStatusFilterMenu;
        /// <summary>
        /// Each constructor sets at most one of these view models. With the parameterless
        /// constructor both stay null, so DisplayMode is List, row clicks run no command and
        /// filtering runs without a lock.
        /// </summary>
        private readonly ScheduledBackupItemsViewModel _scheduledBackupItemsViewModel = null;
        private readonly OneTimeBackupItemsViewModel _oneTimeBackupItemsViewModel = null;

        private BackupTransferItemsTableViewDelegate<TDisplayItem> _delegate;
        /// <summary>
        /// Changed only by OnStatusMenuItemSelected; read when filtering and by the delegate's
        /// empty-list message.
        /// </summary>
        private TransferItemFilter _transferItemFilter;

        /// <summary>
        /// The initial frame is 525 by 430 points; the filter menu is built once here and reused
        /// for every header click.
        /// </summary>
        public BackupsDetailTableView() :
            base(new CGRect(0, 0, 525, 430))
        {
            _transferStatusFilterMenu = CreateTransferStatusFilterMenu();
        }

        public BackupsDetailTableView(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel) : this()
        {
            _scheduledBackupItemsViewModel = scheduledBackupItemsViewModel ?? throw new System.ArgumentNullException(nameof(scheduledBackupItemsViewModel));
        }

        public BackupsDetailTableView(OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel) : this()
        {
            _oneTimeBackupItemsViewModel = oneTimeBackupItemsViewModel ?? throw new System.ArgumentNullException(nameof(oneTimeBackupItemsViewModel));
        }

        /// <summary>
        /// Only the scheduled model supplies a display mode; otherwise List is returned, which
        /// makes ShouldSelectRow reject every row.
        /// </summary>
        public BackupItemsDisplayMode DisplayMode => _scheduledBackupItemsViewModel?.DisplayMode ?? BackupItemsDisplayMode.List;

        public TransferItemFilter TransferItemFilter => _transferItemFilter;

        /// <summary>
        /// The exported selector name must match the Selector string set as Action in
        /// InitializeTableView.
        /// </summary>
        [Export("TableViewClicked:")]
        public void TableViewClicked(NSObject sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            // SelectedRow is -1 when no row is selected, for example after a click on the header.
            var row = SelectedRow;

            if (row != -1)
            {
                // The selected row indexes straight into the data source's items, and the row is
                // deselected at once, so selection is never kept.
                _scheduledBackupItemsViewModel?.NavigationCommand.Execute(DisplayItemsTableDataSource.Data[(int)row]);
                DeselectRow(row);
            }
            else if (ClickedColumn == ColumnCount - 1 && ClickedRow == -1)
            {
                // Reached for a header click (ClickedRow -1) on the last column, which is Status.
                // The menu's first item is placed 10 points in from the header's right edge, less
                // the menu width, at the header's bottom.
                _transferStatusFilterMenu.PopUpMenu(_transferStatusFilterMenu.ItemAt(0), new CGPoint(HeaderView.Frame.Size.Width - _transferStatusFilterMenu.Size.Width - 10, HeaderView.Frame.Size.Height), HeaderView);
            }
        }

        protected override void InitializeTableView()
        {
            base.InitializeTableView();
            // Routes every click on the table to TableViewClicked on this instance.
            Action = new Selector("TableViewClicked:");
            Target = this;
        }

        protected override void CreateTableViewDelegate()
        {
            // The delegate is also kept in a field so Dispose can release it.
            Delegate = _delegate = new BackupTransferItemsTableViewDelegate<TDisplayItem>(DisplayItemsTableDataSource, this);
        }

        protected override void CreateTableColumns()
        {
            // Column order matters: TableViewClicked treats the last column as Status, and the
            // delegate's StatusColumnPosition is 2. Only the status column has no fixed starting
            // width.
            NSTableColumn nameColumn = new NSTableColumn
            {
                Identifier = NameColumnIdentifier,
                Width = 275,
                MinWidth = 275,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle }
            };
            AddColumn(nameColumn);

            NSTableColumn lastUpdatedColumn = new NSTableColumn
            {
                Identifier = LastUpdatedColumnIdentifier,
                Width = 100,
                MinWidth = 100,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_lastmodifiedcolumntitle }
            };
            AddColumn(lastUpdatedColumn);

            NSTableColumn statusColumn = new NSTableColumn
            {
                Identifier = StatusColumnIdentifier,
                MinWidth = 150,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle, Icon = Images.Assets[ImageType.DownCaret] }
            };
            AddColumn(statusColumn);
        }

        protected override void UpdateDataSourceAndReloadData(RangeObservableCollection<TDisplayItem> displayItems)
        {
            // With All, the full collection goes straight to the base class, without filtering or
            // a lock.
            if (_transferItemFilter == TransferItemFilter.All)
            {
                base.UpdateDataSourceAndReloadData(displayItems);
                return;
            }

            Action updateDataSource = () =>
            {
                // Builds a new collection holding only the items whose Status
                // StatusUiToTransferDatabaseMappings.Includes maps into the current filter. Doing
                // this inside the action means displayItems is read while the lock is held.
                RangeObservableCollection<TDisplayItem> newData = RangeObservableCollection<TDisplayItem>.Filter(displayItems, item => StatusUiToTransferDatabaseMappings.Includes(_transferItemFilter, item.Status));

                base.UpdateDataSourceAndReloadData(newData);
            };

            // The lock belongs to whichever view model was supplied; with neither, the filter runs
            // directly.
            if (_scheduledBackupItemsViewModel != null)
            {
                _scheduledBackupItemsViewModel.ExecuteInLock(updateDataSource);
            }
            else if (_oneTimeBackupItemsViewModel != null)
            {
                _oneTimeBackupItemsViewModel.ExecuteInLock(updateDataSource);
            }
            else
            {
                updateDataSource();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the field after disposing means a second Dispose call does not dispose the
            // delegate again.
            _delegate?.Dispose();
            _delegate = null;
            base.Dispose(disposing);
        }

        private NSMenu CreateTransferStatusFilterMenu()
        {
            NSMenu menu = new NSMenu();
            // All is added first: item 0 is checked at start and is also the item PopUpMenu aligns
            // with the click point.
            menu.AddItem(CreateMenuItem(TransferItemFilter.All, ViewModelAssociatedWith.Backup));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Waiting, ViewModelAssociatedWith.Backup));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Processing, ViewModelAssociatedWith.Backup));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Completed, ViewModelAssociatedWith.Backup));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Canceled, ViewModelAssociatedWith.Backup));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Failed, ViewModelAssociatedWith.Backup));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Skipped, ViewModelAssociatedWith.Backup));
            menu.ItemAt(0).State = NSCellStateValue.On;

            return menu;
        }

        private NSMenuItem CreateMenuItem(TransferItemFilter filter, ViewModelAssociatedWith viewModel)
        {
            // OnStatusMenuItemSelected turns this localized title back into the enum, so each
            // filter's title must convert back to that same filter.
            string title = filter.EnumToLocalizedName(viewModel);
            return new NSMenuItem(title, OnStatusMenuItemSelected);
        }

        private void OnStatusMenuItemSelected(object sender, EventArgs e)
        {
            NSMenuItem selectedItem = (NSMenuItem)sender;
            // Radio-style checking: the picked item is turned on and every other item is turned
            // off.
            foreach (NSMenuItem item in selectedItem.Menu.Items)
            {
                item.State = (item == selectedItem ? NSCellStateValue.On : NSCellStateValue.Off);
            }
            _transferItemFilter = TransferItemFilterExtensions.LocalizedNameToEnum(selectedItem.Title);
            // Reapplies the new filter to the full _displayItems list, not to the list currently
            // shown.
            UpdateDataSourceAndReloadData(_displayItems);
        }

        private class BackupTransferItemsTableViewDelegate<T1DisplayItem> : BaseTransferItemsTableViewDelegate<T1DisplayItem> where T1DisplayItem : IDisplayItem
        {
            /// <summary>
            /// A weak reference does not keep the table alive. If the table is gone,
            /// LinkClickAction skips the re-queue branch.
            /// </summary>
            private WeakReference<BackupsDetailTableView<T1DisplayItem>> _tableViewWeakReference;
            /// <summary>
            /// Status is the third column created, at index 2.
            /// </summary>
            protected override int StatusColumnPosition => 2;
            /// <summary>
            /// Resolved through Splat's Locator once, when the delegate is created.
            /// </summary>
            protected readonly Amazon.CloudDrive.Services.IEventService EventService = Locator.Current.GetService<IEventService>();

            public BackupTransferItemsTableViewDelegate(DisplayItemsTableViewDataSource<T1DisplayItem> dataSource, BackupsDetailTableView<T1DisplayItem> tableView) : base(dataSource)
            {
                _tableViewWeakReference = new WeakReference<BackupsDetailTableView<T1DisplayItem>>(tableView);
            }

            protected override NSView GetViewForTransferItem(T1DisplayItem item, TableCell cellView, string identifier)
            {
                switch (identifier)
                {
                    case NameColumnIdentifier:
                        // A recycled cell is reused. Otherwise a new one is created and tagged
                        // with the column identifier so it can be recycled for this column later.
                        IconWithLabelTableCell nameColumnCell = (IconWithLabelTableCell)cellView ?? new IconWithLabelTableCell(20) { Identifier = NameColumnIdentifier };
                        if (!string.IsNullOrEmpty(item.FullPath))
                        {
                            string path = item.FullPath + Environment.NewLine;
                            // Folders get no size line, so a file's tooltip has three lines (path,
                            // size, modified) and a folder's has two (path, modified).
                            string size = item.TargetType == TargetType.Folder ? string.Empty : string.Format(Strings.clouddrive_desktop_statuswindow_sizetooltipformat, new FileSize(item.SizeBytes).ToString()) + Environment.NewLine;
                            string modified = string.Format(Strings.clouddrive_desktop_statuswindow_lastmodified, item.LastModifiedDate.ToAgoShortString());
                            nameColumnCell.ToolTip = path + size + modified;
                        }
                        else
                        {
                            nameColumnCell.ToolTip = string.Empty;
                        }

                        nameColumnCell.StringValue = item.FriendlyName;
                        nameColumnCell.Icon = UIExtensions.GetIconForItem(item);
                        nameColumnCell.TextColor = UIExtensions.LightFontColor;

                        return nameColumnCell;
                    case LastUpdatedColumnIdentifier:
                        TextLabelCell lastUpdatedCell = (TextLabelCell)cellView ?? new TextLabelCell() { Identifier = LastUpdatedColumnIdentifier };

                        if (item.ShowLastModifiedDate)
                        {
                            lastUpdatedCell.StringValue = item.LastModifiedDate.ToAgoShortString();
                        }
                        else
                        {
                            // Clears any date left from an earlier use of a recycled cell when
                            // this item hides its date.
                            lastUpdatedCell.StringValue = null;
                        }
                        lastUpdatedCell.TextColor = UIExtensions.LightFontColor;
                        return lastUpdatedCell;
                    case StatusColumnIdentifier:
                        TransferItemStatusTableCell cell = (TransferItemStatusTableCell)cellView ?? new TransferItemStatusTableCell() { Identifier = StatusColumnIdentifier };
                        // The link title and click action are set on every use, because recycled
                        // cells may have shown a different item.
                        cell.HyperLinkTitle = LinkTitle(item);
                        cell.HyperlinkClickAction = LinkClickAction;
                        cell.Item = item;
                        cell.TextColor = UIExtensions.LightFontColor;
                        return cell;
                    default:
                        throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                }
            }

            public override bool ShouldSelectRow(NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new System.ArgumentNullException(nameof(tableView));
                }

                // The cast assumes this delegate serves a BackupsDetailTableView; any other table
                // type throws InvalidCastException.
                if (((BackupsDetailTableView<T1DisplayItem>)tableView).DisplayMode == BackupItemsDisplayMode.DrillDown)
                {
                    // Only AutoSaveNode folders in drill-down mode can be selected. Files, other
                    // items and List mode are never selectable, so TableViewClicked navigates only
                    // for such folders.
                    return GetDisplayItem(row) is AutoSaveNode autoSaveNode && autoSaveNode.TargetType == TargetType.Folder;
                }

                return false;
            }

            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new System.ArgumentNullException(nameof(tableView));
                }

                var rowView = (TableRowView)base.CoreGetRowView(tableView, row);

                // Only rows that ShouldSelectRow accepts get the hover highlight; the others have
                // it cleared, since row views may be reused.
                if (ShouldSelectRow(tableView, row))
                {
                    rowView.HoverColor = UIExtensions.BackupHoverRowColor;
                }
                else
                {
                    rowView.HoverColor = null;
                }

                // With no items, the base row view is cast to TextLabelRowView and shows a message
                // chosen by the active filter, so an empty Failed filter reads differently from an
                // empty All list.
                if (_dataSource.Data.Count == 0)
                {
                    TextLabelRowView textLabelRowView = (TextLabelRowView)rowView;
                    var view = (BackupsDetailTableView<T1DisplayItem>)tableView;
                    TransferItemFilter filter = view.TransferItemFilter;
                    textLabelRowView.StringValue = filter.EnumToLocalizeEmptyDisplayItemName(ViewModelAssociatedWith.Backup);
                }

                return rowView ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView.BackupsDetailTableView`1/BackupTransferItemsTableViewDelegate`1::CoreGetRowView(AppKit.NSTableView,System.nint)' is null.");
            }

            private void LinkClickAction(IDisplayItem item)
            {
                // Skipped items are re-queued by Id through whichever view model is set. If the
                // table has been released, a skipped item falls through to the checks below.
                if (_tableViewWeakReference.TryGetTarget(out var backupsDetailTableView) && item.Status == TransferStatus.Skipped)
                {
                    backupsDetailTableView._scheduledBackupItemsViewModel?.AddSkippedRecordToQueueCommand.Execute(item.Id);
                    backupsDetailTableView._oneTimeBackupItemsViewModel?.AddSkippedRecordToQueueCommand.Execute(item.Id);
                }
                else if (item.ErrorCode == TransferError.NeedsPhotoLibraryPermissions)
                {
                    // A missing photo-library permission opens system preferences using the URL
                    // path of the item's web link; any other item publishes its cloud link.
                    EventService.Publish(new LaunchSystemPreferenceIntent(item.GetWebLink().UrlPath));
                }
                else
                {
                    EventService.Publish(new LaunchCloudDriveLinkIntent(item.GetWebLink()));
                }
            }

            private string LinkTitle(IDisplayItem item)
            {
                // Must stay in step with LinkClickAction: Skipped items show the re-add text and
                // are re-queued, all others show the view-on-web text.
                return item.Status == TransferStatus.Skipped ?
                       _addToQueue : _viewLinkText;
            }
        }

        /// <summary>
        /// Localized link titles read once, when the type is initialized, and shared by every
        /// instance.
        /// </summary>
        private static readonly string _viewLinkText = Strings.clouddrive_desktop_statuswindow_viewonweb;
        private static readonly string _addToQueue = Strings.clouddrive_desktop_statuswindow_readdtoqueue;
    }
}
