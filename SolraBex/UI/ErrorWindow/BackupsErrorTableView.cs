/*
 * Shows failed backup items as a headerless, single-column table of 75-point rows that cannot be
 * selected. The table view creates its one name column and installs a private delegate, which
 * reads items from the data source supplied by the base class. When the data source is empty, the
 * delegate returns a text row with a localized empty message instead of an item row. Otherwise
 * each row's cell shows name, status, icon and size, and its two buttons run commands on the view
 * model. The delegate holds the table only weakly and reaches the view model through it when a
 * button is clicked.
 */
using System;
using AppKit;
using Serilog.Events;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using CoreGraphics;
using System.Reactive.Disposables;


namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class BackupsErrorTableView<TDisplayItem> : BaseTransferItemsTableView<TDisplayItem>
        where TDisplayItem : IDisplayItem
    {
        /// <summary>
        /// Used both when the column is created and in the delegate's switch in GetViewForItem; a
        /// column with any other identifier reaches the NotImplementedException there.
        /// </summary>
        private const string NameColumnIdentifier = "NameColumn";
        /// <summary>
        /// Read by the delegate's button actions to run the fix, retry and dismiss commands for a
        /// row's item.
        /// </summary>
        public ErrorWindowViewModel ViewModel { get; }

        public BackupsErrorTableView(ErrorWindowViewModel viewModel)
        {
            Guard.NotNull(viewModel, nameof(viewModel));
            
            ViewModel = viewModel;
        }

        /// <summary>
        /// Returning null removes the header row, so the header title set on the column below is
        /// not displayed.
        /// </summary>
        public override NSTableHeaderView HeaderView => null;

        protected override void CreateTableColumns()
        {
            // Width and MinWidth are equal, so the column starts at 275 points and cannot be
            // shrunk below that.
            var nameColumn = new NSTableColumn
            {
                Identifier = NameColumnIdentifier,
                Width      = 275,
                MinWidth   = 275,
                HeaderCell = new TableHeaderCell { Title = "name" }
            };

            AddColumn(nameColumn);
        }
        
        protected override void CreateTableViewDelegate()
        {
            // The delegate receives the data source directly but keeps this table only through a
            // weak reference.
            Delegate = new BackupsErrorTableViewDelegate<TDisplayItem>(DisplayItemsTableDataSource, this);
        }

        private class BackupsErrorTableViewDelegate<T2DisplayItem> : NSTableViewDelegate where T2DisplayItem : IDisplayItem
        {
            private const string RowViewIdentifier = "RowView";
            private const string EmptyRowViewIdentifier = "EmptyRowView";
            
            /// <summary>
            /// Weak so that the delegate, which the table holds, does not keep the table alive; the
            /// button actions read the target when the row is built.
            /// </summary>
            private WeakReference<BackupsErrorTableView<T2DisplayItem>> _tableViewWeakReference;
            private DisplayItemsTableViewDataSource<T2DisplayItem> _dataSource;
            private CompositeDisposable _scope; 

            public BackupsErrorTableViewDelegate(DisplayItemsTableViewDataSource<T2DisplayItem> dataSource, BackupsErrorTableView<T2DisplayItem> tableView)
            {
                _dataSource = dataSource;
                _tableViewWeakReference = new WeakReference<BackupsErrorTableView<T2DisplayItem>>(tableView);
                _scope = new CompositeDisposable();
            }
            
            /// <summary>
            /// Two reuse identifiers keep item rows and the empty-state row in separate reuse
            /// pools; MakeView returns a recycled view or null, and the cast then falls back to a
            /// new instance.
            /// </summary>
            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                Guard.NotNull(tableView, nameof(tableView));
                
                NSTableRowView rowView;
                // The kind of row depends only on whether the list has any items, not on the row
                // index.
                if (_dataSource.Data.Count > 0)
                {
                    rowView = tableView.MakeView(RowViewIdentifier, this) as TableRowView ?? new TableRowView
                              {
                                  Identifier = RowViewIdentifier
                              };
                }
                else
                {
                    rowView = tableView.MakeView(EmptyRowViewIdentifier, this) as TextLabelRowView ?? new TextLabelRowView
                              {
                                  Identifier = EmptyRowViewIdentifier,
                                  DrawsDivider = false
                              };
                }
                
                // The cast holds because the empty branch above always produced a
                // TextLabelRowView, either reused or new.
                if (_dataSource.Data.Count == 0)
                {
                    var dt = (TextLabelRowView)rowView;
                    // The empty text is the localized message for the Failed filter in the backup
                    // context.
                    dt.StringValue = TransferItemFilter.Failed.EnumToLocalizeEmptyDisplayItemName(ViewModelAssociatedWith.Backup);
                }

                if (rowView == null)
                {
                    throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.ErrorWindow.BackupsErrorTableView`1/BackupsErrorTableViewDelegate`1::CoreGetRowView(AppKit.NSTableView,System.nint)' is null.");
                }

                return rowView;
            }
            
            [CanBeNull]
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                Guard.NotNull(tableView, nameof(tableView))
                         .NotNull(tableColumn, nameof(tableColumn));
                
                // Any row index outside Data, which means every row when Data is empty, gets no
                // cell view.
                if (row < 0 || _dataSource?.Data == null || row >= _dataSource.Data.Count)
                {
                    return null;
                }
                
                var item = _dataSource.Data[(int) row];
                var id = tableColumn.Identifier;
                // MakeView gives a reused cell with this identifier or null, and the as-cast
                // yields null for any view that is not a TableCell.
                var view = tableView.MakeView(id, this) as TableCell;
                switch (id)
                {
                    case NameColumnIdentifier:
                        // Casting null stays null, so a new cell is made only when nothing was
                        // reused.
                        var nameColumnView = (ErrorWindowIconLabelTableCell)view ?? new ErrorWindowIconLabelTableCell { Identifier = NameColumnIdentifier };
                        // Tooltips and the bracketed size are set only for items that have a path;
                        // otherwise those fields keep whatever the cell already held.
                        if (!string.IsNullOrEmpty(item.FullPath))
                        {
                            CreateTooltip(item, nameColumnView);
                        }
                        nameColumnView.TextValue        = item.FriendlyName;
                        nameColumnView.SubTextValue     = item.StatusToolTip;
                        nameColumnView.Icon             = UIExtensions.GetIconForItem(item);
                        // Even rows (0, 2, 4…) get the white button color and odd rows the tab
                        // background, which gives alternating stripes.
                        nameColumnView.SetBackgroundColor(row % 2 == 0 ? UIExtensions.WhiteButtonColor : UIExtensions.TabContentBackground);

                        // The table is resolved once, when the row is built, and captured by the
                        // fix and dismiss actions below.
                        _tableViewWeakReference.TryGetTarget(out var table);
                        
                        Action fix;
                        // Auto-fixable errors get a fix button labelled from FixableErrors and run
                        // the fix command. All other errors reuse the same button, labelled
                        // Retry, to retry the record.
                        if (AutoFixErrorHelper.IsAutoFixable(item.ErrorCode))
                        {
                            AutoFixErrorHelper.FixableErrors.TryGetValue(item.ErrorCode, out var buttonCtaText);
                            nameColumnView.CtaButtonText = buttonCtaText;
                            fix = () => table.ViewModel.FixErrorCommand.Execute(item.Id);
                        }
                        else
                        {
                            nameColumnView.CtaButtonText = Strings.clouddrive_desktop_retry;
                            fix = () => table.ViewModel.RetryErroredRecordCommand.Execute(item.Id);   
                        }

                        Action dismiss = () => table.ViewModel.DismissRecordCommand.Execute(item.Id);
                        // Both actions capture this row's item Id, so a reused cell is rebound to
                        // the item it now displays.
                        nameColumnView.RefreshButtonClickActions(fix, dismiss);
                        return nameColumnView;
                        
                }

                throw new NotImplementedException("Unrecognized Identifier : " + id);
            }

            /// <summary>
            /// Builds the name tooltip from the path, then the size for anything that is not a
            /// folder, then the last-modified text, each on its own line. A file gives three lines,
            /// while a folder gives only the path and modified lines.
            /// </summary>
            private void CreateTooltip(T2DisplayItem item, ErrorWindowIconLabelTableCell columnView)
            {
                var path = item.FullPath + Environment.NewLine;
                var sizeString = string.Empty;
                var truncatedSize = string.Empty;
                var lastModifiedDateString =
                    string.Format(Strings.clouddrive_desktop_statuswindow_lastmodified,
                                  item.LastModifiedDate.ToAgoShortString());
                if (item.TargetType != TargetType.Folder)
                {
                    truncatedSize = new FileSize(item.SizeBytes).ToString();
                    sizeString = string.Format(
                                               Strings.clouddrive_desktop_statuswindow_sizetooltipformat,
                                               truncatedSize) + Environment.NewLine;
                }
                
                columnView.TextView.ToolTip    = path + sizeString + lastModifiedDateString;
                columnView.SubTextView.ToolTip = item.StatusToolTip;
                // Folders leave truncatedSize empty, so the size text shown beside the name is
                // cleared rather than left over from a reused cell.
                if (!string.IsNullOrEmpty(truncatedSize))
                {
                    columnView.AdditionalTextValue = string.Format("({0})", truncatedSize);
                }
                else
                {
                    columnView.AdditionalTextValue = string.Empty;
                }
            }

            public override nfloat GetRowHeight(NSTableView tableView, nint row)
            {
                Guard.NotNull(tableView, nameof(tableView));
                
                // Every row has the same fixed height, including the empty-state row.
                return 75;
            }

            public override bool ShouldSelectRow(NSTableView tableView, nint row) 
            {
                Guard.NotNull(tableView, nameof(tableView));
                
                // Rows never highlight on click; all interaction goes through the cell's buttons.
                return false;
            }
        }
    }
}
