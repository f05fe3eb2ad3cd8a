/*
 * Shows a list of transfer items as a scrollable three-column table of name, size and status,
 * filling its whole view. The items collection passed to the controller goes straight to the
 * nested table view, which loads it through its base class. The table's delegate builds or reuses
 * a cell for each row and column. The column identifier strings tie the columns made in
 * CreateTableColumns to the cases in GetViewForTransferItem, so both must stay in step.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityItemsTableViewController : NSViewController
    {
        private NSScrollView _tableScrollView;
        private ActivityItemsTableView _tableView;
        /// <summary>
        /// Only handed to the table view; this controller never reads or changes the items itself.
        /// </summary>
        private readonly SortedObservableCollection<TransferItem> _items;

        public ActivityItemsTableViewController(SortedObservableCollection<TransferItem> items)
        {
            // Rejects null before any view is built, so a half-made controller is never left
            // behind.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items), "[NullGuard] items is null.");
            }

            this._items = items;
            Initialize();
        }

        void Initialize()
        {
            // Autoresizing-mask translation is off so whatever hosts this view must size it with
            // constraints.
            View = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ActivityItemsTableViewController)
            };
            View.SetBackgroundColor(NSColor.White);

            CreateAndAddViews();
        }

        void CreateAndAddViews()
        {            
            // The sorted collection is accepted where the table expects a
            // RangeObservableCollection, so it must be assignable to that type.
            _tableView = new ActivityItemsTableView(_items);
            // The starting frame is only a seed; the edge constraints added below decide the real
            // size. Horizontal elasticity is none so sideways scrolling does not bounce past the
            // edges.
            _tableScrollView = new NSScrollView(View.Frame)
            {
                DocumentView = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_tableScrollView)
            };

            // Clears any drag types registered on the scroll view so it does not act as a drop
            // target for them.
            _tableScrollView.UnregisterDraggedTypes();

            View.AddSubview(_tableScrollView);

            // Multiplier 1 and constant 0 on all four edges pin the scroll view flush to the
            // controller's view.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Bottom, 1, 0)
            });
        }

        class ActivityItemsTableView : BaseTransferItemsTableView<TransferItem>
        {
            /// <summary>
            /// Each string is both a column identifier and the identifier given to new cells, and
            /// the delegate's switch matches on it.
            /// </summary>
            const string NameColumnIdentifier = "Name";
            const string SizeColumnIdentifier = "Size";
            const string StatusColumnIdentifier = "Status";
            /// <summary>
            /// Kept in a field so Dispose can release the delegate this table created.
            /// </summary>
            private ActivityItemsTableViewDelegate _delegate;

            /// <summary>
            /// The 550 by 220 frame is the starting size; the base constructor receives it before
            /// LoadTable binds the items.
            /// </summary>
            public ActivityItemsTableView(RangeObservableCollection<TransferItem> items) : base(new CGRect(0f, 0f, 550, 220))
            {
                LoadTable(items);
            }

            protected override void CreateTableColumns()
            {
                // Widths 270 + 80 + 200 add up to 550, the table's starting width. MinWidth equals
                // Width, so no column can be shrunk below its starting size.
                var nameColumn = new NSTableColumn
                {
                    Identifier = NameColumnIdentifier,
                    Width = 270,
                    MinWidth = 270,
                    HeaderCell = new TableHeaderCell()
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle
                    }
                };
                AddColumn(nameColumn);

                var sizeColumn = new NSTableColumn
                {
                    Identifier = SizeColumnIdentifier,
                    Width = 80,
                    MinWidth = 80,
                    HeaderCell = new TableHeaderCell()
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle
                    }
                };
                AddColumn(sizeColumn);

                var statusColumn = new NSTableColumn
                {
                    Identifier = StatusColumnIdentifier,
                    Width = 200,
                    MinWidth = 200,
                    HeaderCell = new TableHeaderCell()
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle
                    }
                };
                AddColumn(statusColumn);
            }

            protected override void CreateTableViewDelegate()
            {
                // The delegate is built around the data source the base class provides, and is
                // stored both as the table's Delegate and in _delegate.
                Delegate = _delegate = new ActivityItemsTableViewDelegate(DisplayItemsTableDataSource);
            }

            protected override void Dispose(bool disposing)
            {
                // Disposed before the base class, then nulled so a second Dispose call skips it.
                _delegate?.Dispose();
                _delegate = null;

                base.Dispose(disposing);
            }

            class ActivityItemsTableViewDelegate : BaseTransferItemsTableViewDelegate<TransferItem>
            {
                public ActivityItemsTableViewDelegate(DisplayItemsTableViewDataSource<TransferItem> dataSource) : base(dataSource)
                {
                }

                /// <summary>
                /// Zero-based index of the Status column, the third one added in
                /// CreateTableColumns; it must change if the column order does.
                /// </summary>
                protected override int StatusColumnPosition => 2;

                public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
                {
                    if (tableView == null)
                    {
                        throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
                    }

                    // Reuses a row view with RowViewIdentifier when the table has one, otherwise
                    // makes a new one with that identifier. A reused view of another type would
                    // make the cast throw.
                    var view = ((TableRowView)tableView.MakeView(RowViewIdentifier, this)) ?? new TableRowView { Identifier = RowViewIdentifier };

                    // Set on every returned row, reused ones included, so no row draws a divider.
                    view.DrawsDivider = false;

                    return view;
                }

                /// <summary>
                /// cellView is null when there is nothing to reuse; each case then makes a cell of
                /// its column's type, tagged with the same identifier so it can be reused later.
                /// </summary>
                protected override NSView GetViewForTransferItem(TransferItem item, TableCell cellView, string identifier)
                {
                    switch (identifier)
                    {
                        case NameColumnIdentifier:
                            var nameView = (IconWithLabelTableCell)cellView ??
                                           new IconWithLabelTableCell(20f) { Identifier = NameColumnIdentifier };

                            nameView.StringValue = item.FriendlyName;
                            nameView.Icon = UIExtensions.GetIconForItem(item);
                            nameView.TextColor = UIExtensions.NormalFontColor;
                            nameView.ToolTip = item.FullPath;

                            return nameView;

                        case SizeColumnIdentifier:
                            var sizeView = (TextLabelCell)cellView ??
                                           new TextLabelCell(null) { Identifier = SizeColumnIdentifier };

                            // Folders get a null value and so an empty size cell; files show
                            // SizeBytes formatted by FileSize.
                            sizeView.StringValue = item.TargetType == TargetType.Folder
                                ? null
                                : new FileSize(item.SizeBytes).ToString();
                            sizeView.TextColor = UIExtensions.LightFontColor;

                            return sizeView;
                        case StatusColumnIdentifier:
                            var statusView = (TransferItemStatusTableCell)cellView ??
                                             new TransferItemStatusTableCell { Identifier = StatusColumnIdentifier };

                            // The status cell gets the whole item rather than a single string and
                            // renders the status from it.
                            statusView.Item = item;
                            statusView.TextColor = UIExtensions.LightFontColor;

                            return statusView;
                        default:
                            // Any identifier other than the three above throws, so a new column
                            // also needs a new case here.
                            throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                    }
                }
            }
        }
    }
}
