/*
 * Shows restore (download) transfer items from a TransferItemsViewModel in a table with Name, Size
 * and Status columns, and a status filter menu that pops up from the Status column header. The
 * constructor stores the view model, builds the filter menu and loads the view model's items.
 * Header clicks reach TableViewClicked through the Action and Target set in InitializeTableView. A
 * menu choice checks that item and writes the matching filter to the view model's SelectedFilter.
 * A nested delegate builds or reuses the cell for each column and holds the view model weakly for
 * the status link and the empty-table message.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ObjCRuntime;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class RestoreTransferItemsTableView : BaseTransferItemsTableView<TransferItem>
    {
        #region Constants

        /// <summary>
        /// These identifiers name both the columns and their cells; GetViewForTransferItem switches
        /// on them, and any other identifier throws.
        /// </summary>
        private const string NameColumnIdentifier = "Name";
        private const string SizeColumnIdentifier = "Size";
        private const string StatusColumnIdentifier = "Status";

        #endregion

        #region Data Members

        /// <summary>
        /// Source of the loaded items and the target of the selected filter.
        /// </summary>
        private TransferItemsViewModel _transferItemsViewModel;
        /// <summary>
        /// Used in TableViewClicked; built by CreateTransferStatusFilterMenu in the constructor.
        /// </summary>
        private readonly NSMenu _transferStatusFilterMenu;
        /// <summary>
        /// Kept so Dispose can release the delegate it created.
        /// </summary>
        private RestoreTransferItemsTableViewDelegate _delegate;

        #endregion

        /// <summary>
        /// Shows the view model's items; the columns Name, Size and Status take 650 points.
        /// </summary>
        public RestoreTransferItemsTableView([NotNull] TransferItemsViewModel transferItemsViewModel)
            : base(new CGRect(0, 0, 650, 430))
        {
            // A null view model throws before the menu is built or any items are loaded.
            _transferItemsViewModel = transferItemsViewModel ?? throw new ArgumentNullException(nameof(transferItemsViewModel));
            _transferStatusFilterMenu = CreateTransferStatusFilterMenu();
            LoadTable(transferItemsViewModel.TransferItems);
        }

        #region NSTableView Overrides

        /// <summary>
        /// Show the the transfer status filter when the header is clicked on.
        /// </summary>
        [Export(@"TableViewClicked:")]
        public void TableViewClicked([NotNull] NSObject sender)
        {
            // A null sender throws. The menu pops up only for a header click on the last column
            // while no row is clicked or selected. It is anchored near the header's right edge,
            // offset by the menu width plus 10. Other clicks do nothing here.
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender), @"[NullGuard] sender is null.");
            }

            // clicking on the header of the last column gives us a clicked row of -1
            if (ClickedColumn == ColumnCount - 1 && ClickedRow == -1 && SelectedRow == -1)
            {
                // popup the menu under the filter
                _transferStatusFilterMenu.PopUpMenu(_transferStatusFilterMenu.ItemAt(0), new CGPoint(HeaderView.Frame.Size.Width - _transferStatusFilterMenu.Size.Width - 10, HeaderView.Frame.Size.Height), HeaderView);
            }
        }

        /// <summary>
        /// The base initialization runs first, then the click action is attached on top of it.
        /// </summary>
        protected override void InitializeTableView()
        {
            base.InitializeTableView();

            // this needs to be defined to receive the mouse click
            Action = new Selector("TableViewClicked:");
            // Setting the target to this table means the selector resolves to TableViewClicked on
            // this instance.
            Target = this;
        }

        #region Table Components

        protected override void CreateTableViewDelegate()
        {
            // Stored in _delegate as well so Dispose can release it.
            Delegate = _delegate = new RestoreTransferItemsTableViewDelegate(DisplayItemsTableDataSource, this);
        }

        /// <summary>
        /// Minimum widths 400 + 90 + 160 add up to the 650 point frame width. The Status header
        /// shows a down caret, which marks it as the column that opens the filter menu.
        /// </summary>
        protected override void CreateTableColumns()
        {
            // Name Column
            var column0 = new NSTableColumn() {
                Identifier = NameColumnIdentifier,
                Width = 400,
                MinWidth = 400,
                HeaderCell = new TableHeaderCell() {
                    Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle
                }
            };

            AddColumn(column0);

            // Size column
            var column1 = new NSTableColumn() {
                Identifier = SizeColumnIdentifier,
                Width = 90,
                MinWidth = 90,
                HeaderCell = new TableHeaderCell() {
                    Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle
                }
            };

            AddColumn(column1);

            // Status (downloading, error...)
            var column2 = new NSTableColumn() {
                Identifier = StatusColumnIdentifier,
                MinWidth = 160,
                HeaderCell = new TableHeaderCell() {
                    Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle,
                    Icon = Images.Assets[ImageType.DownCaret]
                }
            };

            AddColumn(column2);
        }

        #endregion

        /// <summary>
        /// The delegate is disposed whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _delegate?.Dispose();
            _delegate = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills cells for the three columns and builds the empty-table row text.
        /// </summary>
        private class RestoreTransferItemsTableViewDelegate : BaseTransferItemsTableViewDelegate<TransferItem>
        {
            #region Data Members

            /// <summary>
            /// A weak reference so the delegate does not keep the view model alive; each use goes
            /// through TryGetTarget.
            /// </summary>
            [NotNull] private readonly WeakReference<TransferItemsViewModel> _weakViewModel;
            /// <summary>
            /// Matches the Status column, the third one added in CreateTableColumns.
            /// </summary>
            protected override int StatusColumnPosition => 2;
            
            #endregion

            #region Constructor

            public RestoreTransferItemsTableViewDelegate([NotNull] DisplayItemsTableViewDataSource<TransferItem> dataSource, [NotNull] RestoreTransferItemsTableView tableView) : base(dataSource)
            {
                // Reads the outer table's private view model field; only a weak reference to it is
                // kept.
                _weakViewModel = new WeakReference<TransferItemsViewModel>(tableView._transferItemsViewModel);
            }

            #endregion

            #region NSTableViewDelegate

            /// <summary>
            /// A recycled cell is reused when it has the right type; otherwise a new one is created
            /// with the column identifier, so later rows can reuse it.
            /// </summary>
            protected override NSView GetViewForTransferItem(TransferItem item, [CanBeNull] TableCell cellView, string identifier)
            {
                switch (identifier)
                {
                    case NameColumnIdentifier:
                    {
                        var v = cellView as IconWithLabelTableCell ?? new IconWithLabelTableCell(20f) { Identifier = NameColumnIdentifier };
                        v.StringValue = item.FriendlyName;
                        v.Icon = UIExtensions.GetIconForItem(item);
                        v.TextColor = UIExtensions.NormalFontColor;
                        v.ToolTip = item.FullPath;
                        return v;
                    }
                    case SizeColumnIdentifier:
                    {
                        var v = cellView as TextLabelCell ?? new TextLabelCell() { Identifier = SizeColumnIdentifier };
                        // When ShowEmptySize is true the size text is null, so the cell shows
                        // nothing.
                        v.StringValue = item.ShowEmptySize ? null : new FileSize(item.SizeBytes).ToString();
                        v.TextColor = UIExtensions.LightFontColor;
                        return v;
                    }
                    case StatusColumnIdentifier:
                    {
                        var v = cellView as TransferItemStatusTableCell ?? new TransferItemStatusTableCell() { Identifier = StatusColumnIdentifier };
                        // If the view model has been collected, the link title and action are not
                        // set on this cell.
                        if (_weakViewModel.TryGetTarget(out var viewModel))
                        {
                            v.HyperLinkTitle = viewModel.ViewLinkText;
                            v.HyperlinkClickAction = LinkClickAction;
                        }
                        v.Item = item;
                        v.TextColor = UIExtensions.LightFontColor;
                        return v;
                    }
                    default:
                        throw new NotImplementedException(@"Unrecognized Identifier : " + identifier);
                }
            }

            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");
                }

                var result = (TableRowView)base.CoreGetRowView(tableView, row);
                // With no items, the base row is treated as a text row and shows the localized
                // empty message for the currently selected filter.
                if (_dataSource.Data.Count == 0)
                {
                    var textRow = (TextLabelRowView)result;
                    _weakViewModel.TryGetTarget(out var viewModel);
                    var filterText = viewModel.SelectedFilter;

                    textRow.StringValue = filterText.EnumToLocalizeEmptyDisplayItemName(ViewModelAssociatedWith.Downloader);
                }

                // A null row from the base throws InvalidOperationException instead of being
                // returned.
                return result ??
                       throw new InvalidOperationException(
                           $"[NullGuard] Return value of method '{typeof(NSTableRowView)} {typeof(RestoreTransferItemsTableView)}/{nameof(RestoreTransferItemsTableViewDelegate)}::{nameof(CoreGetRowView)}({typeof(NSTableView)},{typeof(nint)})' is null."
                           );
            }

            /// <summary>
            /// Forwards status link clicks to the view model's ViewItem; does nothing once the view
            /// model has been collected.
            /// </summary>
            private void LinkClickAction(IDisplayItem item)
            {
                if (_weakViewModel.TryGetTarget(out var viewModel))
                {
                    viewModel.ViewItem(item);
                }
            }

            #endregion
        }

        /// <summary>
        /// Six filters in order All, Waiting, Processing, Completed, Canceled, Failed. All starts
        /// checked, and item 0 is the item the popup is anchored to.
        /// </summary>
        private NSMenu CreateTransferStatusFilterMenu()
        {
            var menu = new NSMenu();
            menu.AddItem(CreateMenuItem(TransferItemFilter.All, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Waiting, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Processing, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Completed, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Canceled, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Failed, ViewModelAssociatedWith.Downloader));
            menu.ItemAt(0).State = NSCellStateValue.On;

            return menu;
        }

        private NSMenuItem CreateMenuItem(TransferItemFilter filter, ViewModelAssociatedWith viewModel)
        {
            var name = filter.EnumToLocalizedName(viewModel);
            // Every item shares one handler, which tells the items apart by their title.
            return new NSMenuItem(name, OnStatusMenuItemSelected);
        }

        /// <summary>
        /// Example: choosing Completed sets that item On and the other five Off, then maps the
        /// title back to TransferItemFilter.Completed for SelectedFilter. This depends on each
        /// localized name mapping back to a single filter.
        /// </summary>
        private void OnStatusMenuItemSelected(object sender, EventArgs e)
        {
            var clickedMenuItem = (NSMenuItem)sender;

            // Set check after all menu items' states are reset
            foreach (var menuItem in clickedMenuItem.Menu.ItemArray())
            {
                menuItem.State = (ReferenceEquals(menuItem, clickedMenuItem)) ? NSCellStateValue.On : NSCellStateValue.Off;
            }

            _transferItemsViewModel.SelectedFilter = TransferItemFilterExtensions.LocalizedNameToEnum(clickedMenuItem.Title);
        }

        #endregion
    }
}
