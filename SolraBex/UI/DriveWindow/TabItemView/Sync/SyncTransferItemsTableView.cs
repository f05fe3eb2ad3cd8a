/*
 * Table of sync transfer items with four columns: name, last-modified date, size and status. Rows
 * are sorted by last-modified date, newest first. The overrides supply the columns and a nested
 * delegate that builds or reuses one cell per column identifier. For rows of items still
 * processing, the date column shows a live remaining time through a PropertyChanged handler. Cells
 * are reused, so a ConditionalWeakTable records which item each date cell listens to, and the
 * handler can be moved when the cell is bound to another row. When the data is empty, the delegate
 * writes a filter-specific message into the row.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using System.Reactive.Disposables;
using ObjCRuntime;
using System.Runtime.CompilerServices;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync
{
    /// <summary>
    /// Represents a custom AppKit.NSTable that holds information about custom transfer item for the transfer workflows.
    /// </summary>
    public class SyncTransferItemsTableView : BaseTransferItemsTableView<TransferItem>
    {
        #region Constants

        /// <summary>
        /// These identifiers are shared by CreateTableColumns and the delegate's switch; a column
        /// with any other identifier makes GetViewForTransferItem throw.
        /// </summary>
        private const string NameColumnIdentifier = "Name";
        private const string LastModifiedDateColumnIdentifier = "LastModifiedDate";
        private const string SizeColumnIdentifier = "Size";
        private const string StatusColumnIdentifier = "Status";
        #endregion Constants

        #region Private Members

        /// <summary>
        /// Reference to the delegate that Dispose clears.
        /// </summary>
        SyncTransferItemsTableViewDelegate _delegate;
        SyncStatusTabViewModel _viewModel;
        #endregion PrivateMembers

        #region Constructor

        /// <summary>
        /// Shows the sync items; the four columns take 770 points.
        /// </summary>
        public SyncTransferItemsTableView(RangeObservableCollection<TransferItem> transferItems, SyncStatusTabViewModel viewModel)
            : base(new CGRect(0, 0, 770, 430))
        {
            // Null is rejected because CreateTableViewDelegate reads
            // _viewModel.SyncItemsViewModel.
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            LoadTable(transferItems);
        }

        protected override void InitializeTableView()
        {
            base.InitializeTableView();

            // Sorts on the LastModifiedDate identifier; false means descending, so the newest
            // items come first.
            SortDescriptors = new NSSortDescriptor[] {
                new NSSortDescriptor(SyncTransferItemsTableView.LastModifiedDateColumnIdentifier, false)
            };
        }
        #endregion Constructor
        #region Protected Methods

        protected override void CreateTableViewDelegate()
        {
            // The delegate gets the table's data source for rows and the sync items view model for
            // the empty-row message.
            Delegate = _delegate = new SyncTransferItemsTableViewDelegate(DisplayItemsTableDataSource, _viewModel.SyncItemsViewModel);
        }

        protected override void CreateTableColumns()
        {
            // Create the first column which contains the name of the folder/file.
            var nameColumn = new NSTableColumn
            {
                Identifier = NameColumnIdentifier,
                Width = 400,
                MinWidth = 400,
                HeaderCell = new Amazon.CloudDrive.UI.Controls.TableControls.TableHeaderCell()
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle,
                    }
            };
            AddColumn(nameColumn);

            // Create remaining columns.
            var lastModifiedDateColumn = new NSTableColumn
            {
                Identifier = LastModifiedDateColumnIdentifier,
                Width = 120,
                MinWidth = 120,
                HeaderCell = new Amazon.CloudDrive.UI.Controls.TableControls.TableHeaderCell()
                        {
                            Title = Strings.clouddrive_desktop_statuswindow_dateuploadedcolumntitle,
                        }
            };
            AddColumn(lastModifiedDateColumn);

            var sizeColumn = new NSTableColumn
            {
                Identifier = SizeColumnIdentifier,
                Width = 90,
                MinWidth = 90,
                HeaderCell = new Amazon.CloudDrive.UI.Controls.TableControls.TableHeaderCell()
                        {
                            Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle,
                        }
            };
            AddColumn(sizeColumn);

            // Only a 160-point minimum is set here; with 400 + 120 + 90 for the other columns, the
            // total is 770, the width of the initial frame.
            var statusColumn = new NSTableColumn
            {
                Identifier = StatusColumnIdentifier,
                MinWidth = 160,
                HeaderCell = new Amazon.CloudDrive.UI.Controls.TableControls.TableHeaderCell()
                        {
                            Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle,
                        }
            };

            // Added fourth, at index 3, which StatusColumnPosition relies on.
            AddColumn(statusColumn);
        }

        /// <summary>
        /// Drops the delegate reference before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _delegate = null;
            base.Dispose(disposing);
        }

        #endregion Protected Methods
        #region Private delegate

        /// <summary>
        /// Maps each transfer item and column identifier to a configured cell view, and fills the
        /// empty-table row with a message.
        /// </summary>
        private class SyncTransferItemsTableViewDelegate : BaseTransferItemsTableViewDelegate<TransferItem>
        {
            #region Private members
            /// <summary>
            /// Held weakly so this delegate does not keep the view model alive.
            /// </summary>
            private WeakReference<SyncItemsViewModel> _weakViewModel;
            /// <summary>
            /// Weak-keyed map from a reused date cell to the item whose PropertyChanged it is
            /// subscribed to; an entry goes away when its cell is collected.
            /// </summary>
            private readonly ConditionalWeakTable<TransferItemTimeCell, TransferItem> _boundDateItems = new ConditionalWeakTable<TransferItemTimeCell, TransferItem>();
            #endregion Private members

            #region Constructors

            public SyncTransferItemsTableViewDelegate(DisplayItemsTableViewDataSource<TransferItem> dataSource, SyncItemsViewModel vm) : base(dataSource)
            {
                _weakViewModel = new WeakReference<SyncItemsViewModel>(vm);
            }
            #endregion Constructors

            #region Implementation

            /// <summary>
            /// Must match the status column's index in CreateTableColumns: name 0, date 1, size 2,
            /// status 3.
            /// </summary>
            protected override int StatusColumnPosition => 3;

            /// <summary>
            /// A non-null cellView is a reused cell cast to the column's cell type; a null one
            /// means a new cell is created with the column's identifier, so later reuse finds it.
            /// </summary>
            protected override NSView GetViewForTransferItem(TransferItem item, TableCell cellView, string identifier)
            {
                switch (identifier)
                {
                    case NameColumnIdentifier:
                        var iconCell = (IconWithLabelTableCell)cellView ??
                            new IconWithLabelTableCell(23)
                            {
                                Identifier = NameColumnIdentifier
                            };
                        iconCell.StringValue = item.FriendlyName;
                        iconCell.ToolTip = item.FullPath;
                        iconCell.Icon = UIExtensions.GetIconForItem(item);
                        iconCell.TextColor = UIExtensions.NormalFontColor;

                        return iconCell;
                    case LastModifiedDateColumnIdentifier:
                        var dateCell = (TransferItemTimeCell)cellView ??
                           new TransferItemTimeCell
                           {
                               Identifier = LastModifiedDateColumnIdentifier
                           };

                        string dateStringValue = string.Empty;

                        // Remove handler from previous bound row item
                        TransferItem previousItem;
                        // A reused cell may still be subscribed to the item of its previous row;
                        // unhooking it stops that item's changes from rewriting this row's date.
                        if (_boundDateItems.TryGetValue(dateCell, out previousItem))
                        {
                            previousItem.PropertyChanged -= dateCell.UpdateRemainingTime;
                            _boundDateItems.Remove(dateCell);
                        }

                        // Completed or errored items show a static relative date; processing items
                        // subscribe for live updates; any other status leaves the text as an empty
                        // string.
                        if (item.Status == TransferStatus.Completed || item.Status == TransferStatus.Errored)
                        {
                            item.PropertyChanged -= dateCell.UpdateRemainingTime;
                            dateStringValue = item.LastModifiedDate.ToAgoShortString();
                        }
                        else if (item.Status == TransferStatus.Processing)
                        {
                            item.PropertyChanged += dateCell.UpdateRemainingTime;
                            // ConditionalWeakTable.Add throws on an existing key; the TryGetValue
                            // and Remove above make sure this cell has no entry.
                            _boundDateItems.Add(dateCell, item);
                            // A remaining time of exactly −1 second shows as null, leaving the
                            // cell blank; any other value is formatted as a short remaining-time
                            // string.
                            dateStringValue = item.RemainingTimeInSeconds.Equals(TimeSpan.FromSeconds(-1)) ? null : item.RemainingTimeInSeconds.ToRemainingShortString();
                        }
                        else
                        {
                            item.PropertyChanged -= dateCell.UpdateRemainingTime;
                        }

                        dateCell.StringValue = dateStringValue;
                        return dateCell;
                    case SizeColumnIdentifier:
                        var sizeCell = (TextLabelCell)cellView ??
                            new TextLabelCell()
                            {
                                Identifier = SizeColumnIdentifier
                            };

                        // Folders show no size; for files, the byte count is formatted through
                        // FileSize.
                        sizeCell.StringValue = (item.TargetType == TargetType.Folder) ? null : new FileSize(item.SizeBytes).ToString();
                        sizeCell.TextColor = UIExtensions.LightFontColor;
                        return sizeCell;
                    case StatusColumnIdentifier:
                        var statusCell = (TransferItemStatusTableCell)cellView ??
                            new TransferItemStatusTableCell
                            {
                                Identifier = StatusColumnIdentifier
                            };

                        // The status cell gets the whole item and builds its own display from it.
                        statusCell.Item = item;
                        statusCell.TextColor = UIExtensions.LightFontColor;
                        return statusCell;
                    default:
                        // Reached only for a column whose identifier is not one of the four
                        // constants.
                        throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                }
            }

            /// <summary>
            /// The base class builds the row view; when the data source has no items, that row is
            /// cast to TextLabelRowView and shows a message for the current filter.
            /// </summary>
            public override NSTableRowView CoreGetRowView([NullAllowed] NSTableView tableView, nint row)
            {
                if (tableView == null)
                    throw new ArgumentNullException("tableView", "[NullGuard] tableView is null.");

                var rowView = (TableRowView)base.CoreGetRowView(tableView, row);

                if (_dataSource.Data.Count == 0)
                {
                    var textLabelRow = (TextLabelRowView)rowView;
                    SyncItemsViewModel vm;
                    _weakViewModel.TryGetTarget(out vm);
                    var filter = vm.SelectedFilter;
                    // The message comes from the selected filter in the sync context, so an empty
                    // list reads differently for each filter.
                    textLabelRow.StringValue = filter.EnumToLocalizeEmptyDisplayItemName(ViewModelAssociatedWith.Sync);
                }

                // A null row view from the base call fails here instead of reaching AppKit.
                return rowView ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync.SyncTransferItemsTableView/SyncTransferItemsTableViewDelegate::CoreGetRowView(AppKit.NSTableView,System.nint)' is null.");
            }

            #endregion Implementation
        }

        #endregion Private delegate
    }
}
