/*
 * Base table delegate that turns rows of the shared data source into row views and cell views.
 * Subclasses supply the cell for each column and the index of the status column. When Data is
 * empty, the single row the data source still reports gets a TextLabelRowView with no divider and
 * no cell views. Rows and columns can never be selected. Each time a row view is added, a status
 * cell found at StatusColumnPosition has its icon animation started or stopped.
 */
using System;
using AppKit;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class BaseTransferItemsTableViewDelegate<TDisplayItem> : NSTableViewDelegate
        where TDisplayItem : IDisplayItem
    {
        protected BaseTransferItemsTableViewDelegate(DisplayItemsTableViewDataSource<TDisplayItem> dataSource)
        {
            _dataSource = dataSource;
        }
        
        /// <summary>
        /// Column index that DidAddRowView passes to ViewAtColumn. It must match the position where
        /// subclasses place the status cell.
        /// </summary>
        protected abstract int StatusColumnPosition { get; }

        /// <summary>
        /// Returns default, which is null for reference types, when the row lies outside Data
        /// instead of throwing. For example, row 0 of an empty collection, or a row removed before
        /// the sampled reload, both give null.
        /// </summary>
        protected TDisplayItem GetDisplayItem(nint rowNum)
        {
            var displayItem = default(TDisplayItem);
            try
            {
                displayItem = _dataSource.Data[(int) rowNum];
            }
            catch (IndexOutOfRangeException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            return displayItem;
        }

        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            }
            // Non-empty tables reuse row views by identifier through MakeView and create one only
            // when none is available. The empty case uses a separate identifier, so the two kinds
            // of row view are never swapped for each other.
            if (_dataSource.Data.Count > 0)
            {
                var tableRowView = (TableRowView) tableView.MakeView(RowViewIdentifier, this) ??
                                   new TableRowView {Identifier = RowViewIdentifier};

                return tableRowView ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.Controls.TableControls.StatusTable.BaseTransferItemsTableViewDelegate`1::CoreGetRowView(AppKit.NSTableView,System.nint)' is null.");
            }

            var statusRowView = (TextLabelRowView)tableView.MakeView(EmptyRowViewIdentifier, this) ??
                                new TextLabelRowView {Identifier = EmptyRowViewIdentifier, DrawsDivider = false};

            var noStatusRowView = statusRowView;
            return noStatusRowView ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.Controls.TableControls.StatusTable.BaseTransferItemsTableViewDelegate`1::CoreGetRowView(AppKit.NSTableView,System.nint)' is null.");
        }

        [CanBeNull]
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            }
            if (tableColumn == null)
            {
                throw new ArgumentNullException(nameof(tableColumn), "[NullGuard] tableColumn is null.");
            }
            // The placeholder row of an empty table gets no cell. An out-of-range row also returns
            // null through GetDisplayItem.
            if (_dataSource.Data.Count == 0)
            {
                return null;
            }

            var item = GetDisplayItem(row);

            if (item == null)
            {
                return null;
            }

            // The as cast turns a missing view, or a view that is not a TableCell, into null.
            // GetViewForTransferItem must therefore accept a null cellView.
            var cellView = tableView.MakeView(tableColumn.Identifier, this) as TableCell;

            // The column identifier is passed along so the subclass can choose the content for
            // each column.
            return GetViewForTransferItem(item, cellView, tableColumn.Identifier);
        }

        protected abstract NSView GetViewForTransferItem(TDisplayItem item, TableCell cellView, string identifier);

        /// <summary>
        /// Always returns false, so no row can be selected.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            }
            return false;
        }

        public override bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            }
            if (tableColumn == null)
            {
                throw new ArgumentNullException(nameof(tableColumn), "[NullGuard] tableColumn is null.");
            }
            return false;
        }

        public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            }
            if (rowView == null)
            {
                throw new ArgumentNullException(nameof(rowView), "[NullGuard] rowView is null.");
            }
            // Row views without a TransferItemStatusTableCell in the status column are skipped.
            // This includes the empty placeholder row, which has no cells.
            if (!(rowView.ViewAtColumn(StatusColumnPosition) is TransferItemStatusTableCell statusViewCell))
            {
                return;
            }

            // AnimateIcon reads the cell's current Item, so the cell must already have an item
            // when its row view is added.
            statusViewCell.AnimateIcon();
        }

        /// <summary>
        /// Disposes the data source it was given, even though this delegate did not create it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _dataSource?.Dispose();
            _dataSource = null;
            base.Dispose(disposing);
        }
        
        protected const string RowViewIdentifier = "RowView";
        protected const string EmptyRowViewIdentifier = "EmptyRowView";
        
        protected DisplayItemsTableViewDataSource<TDisplayItem> _dataSource;
    }
}
