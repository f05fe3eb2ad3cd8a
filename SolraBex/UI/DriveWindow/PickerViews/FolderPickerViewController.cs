/*
 * Shows a folder picker: a header with a refresh button, a single-column table listing the folders
 * of one node branch, a loading spinner, and a footer button that opens a dialog to create a
 * folder. LoadAsync fetches a branch from the view model on a background thread, then on the main
 * thread stores it in _data, reloads the table and selects a node. The table's data source and
 * delegate methods read _data. Each load takes a number from _loadVersion, and only the most
 * recent load is applied, so overlapping loads from startup, refresh, row clicks and folder
 * creation cannot overwrite newer results with older ones.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NullGuard;
using ReactiveUI;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    /// <summary>
    /// Acts as the data source and delegate of its own table view, so row counts, cells, row views
    /// and selection checks all come from the members below.
    /// </summary>
    public class FolderPickerViewController : BasePickerViewController<CloudDrivePickerViewModel>, INSTableViewDelegate, INSTableViewDataSource
    {
        /// <summary>
        /// Reuse identifier used to request row views in CoreGetRowView and given to newly created
        /// ones.
        /// </summary>
        private const string RowViewIdentifier = "FoldersRowView";

        /// <summary>
        /// Height of every table row, in points.
        /// </summary>
        private const float RowHeight = 50.0f;

        private DriveButton _refreshFoldersButton;
        private NSProgressIndicator _loadingIndicator;
        private NSScrollView _folderListContainer;
        private NSTableView _foldersTableView;
        private NSTableColumn _folderListColumn;
        private DriveButton _createNewFolderButton;
        /// <summary>
        /// Branch currently shown; its TotalItems is the row count, and rows index into it. It is
        /// null until the first load completes.
        /// </summary>
        private NodeBranch _data;
        /// <summary>
        /// Incremented once per LoadAsync call, so each load knows whether a newer load has started
        /// since.
        /// </summary>
        private int _loadVersion;

        private bool _canCreateNewFolders;
        
        public FolderPickerViewController([AllowNull] CloudDrivePickerViewModel viewModel) 
            : base(viewModel)
        {
            // The view model is required even though the parameter is marked AllowNull.
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");
            App.AddHealthMetric(HealthMetrics.WindowOpened.CloudPicker);
            // Starts the first load on the thread pool with no node id, so LoadAsync refreshes the
            // view model and shows the root branch.
            Task.Run(() => LoadAsync());
        }

        protected override void CreateHeaderView()
        {
            base.CreateHeaderView();

            _refreshFoldersButton = DriveButton.SecondaryButton(Strings.clouddrive_desktop_clouddrivepicker_refreshbutton);
            _refreshFoldersButton.Identifier = nameof(_refreshFoldersButton);
            HeaderViewContainer.AddSubview(_refreshFoldersButton);
            // Centers the refresh button vertically in the header and insets it 25 points from the
            // header's trailing edge.
            View.AddConstraints(new []
            {
                NSLayoutConstraint.Create(_refreshFoldersButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                                          HeaderViewContainer, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_refreshFoldersButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                                          HeaderViewContainer, NSLayoutAttribute.Trailing, 1, -25)
            });
        }

        protected override void AddContentView()
        {
            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning
            };

            // Column headers are hidden, so the table shows rows only.
            _foldersTableView = new NSTableView
            {
                Identifier = nameof(_foldersTableView),
                ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.Sequential,
                HeaderView = null,
                RowHeight = RowHeight
            };

            _folderListColumn = new NSTableColumn
            {
                Editable = false,
                ResizingMask = NSTableColumnResizing.Autoresizing
            };
            _foldersTableView.AddColumn(_folderListColumn);

            // Weak references avoid a retain cycle, since this controller already holds the table
            // view.
            _foldersTableView.WeakDataSource = this;
            _foldersTableView.WeakDelegate = this;

            _folderListContainer = new NSScrollView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ScrollerStyle = NSScrollerStyle.Legacy,
                AutohidesScrollers = true,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                Identifier = nameof(_folderListContainer),
                DocumentView = _foldersTableView
            };

            View.AddSubview(_folderListContainer);
            View.AddSubview(_loadingIndicator);
            // The list fills the space between the header and the footer at full width, and the
            // spinner sits at the center of the list.
            View.AddConstraints(new []
            {
                NSLayoutConstraint.Create(_folderListContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                                          HeaderViewContainer, NSLayoutAttribute.Bottom, 1, 0),

                NSLayoutConstraint.Create(_folderListContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                                          View, NSLayoutAttribute.Leading, 1, 0),

                NSLayoutConstraint.Create(_folderListContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                                          View, NSLayoutAttribute.Trailing, 1, 0),

                NSLayoutConstraint.Create(_folderListContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                                          FooterViewContainer, NSLayoutAttribute.Top, 1, 0),

                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                                          _folderListContainer, NSLayoutAttribute.CenterX, 1, 0),

                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                                          _folderListContainer, NSLayoutAttribute.CenterY, 1, 0)
            });
        }

        protected override void CreateFooterView()
        {
            base.CreateFooterView();

            _createNewFolderButton =
                DriveButton.PrimaryButton(Strings.clouddrive_desktop_clouddrivepicker_newfolderbutton);
            _createNewFolderButton.Identifier = nameof(_createNewFolderButton);
            // Uses the stored flag, so a CanCreateNewFolders value set before the footer existed
            // still applies once the button is built.
            _createNewFolderButton.Hidden = !CanCreateNewFolders;
            View.AddSubview(_createNewFolderButton);
            View.AddConstraints(new []
            {
                NSLayoutConstraint.Create(_createNewFolderButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                                          FooterViewContainer, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_createNewFolderButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                                          FooterViewContainer, NSLayoutAttribute.Leading, 1, 25)
            });
        }

        public bool CanCreateNewFolders
        {
            // Only this class can read the flag; other code can only set it.
            private get => _canCreateNewFolders;
            [param: AllowNull] set
            {
                // The button may not exist yet; in that case only the field is stored, and
                // CreateFooterView applies it later.
                if (_createNewFolderButton != null)
                {
                    _createNewFolderButton.Hidden = !value;
                }
                _canCreateNewFolders = value;
                View.NeedsDisplay = true;
            }
        }

        protected override void WireEvents()
        {
            base.WireEvents();

            // The button may be missing, so the subscription is skipped then; clicks are handled
            // on the main thread because the dialog is AppKit UI.
            _createNewFolderButton?.AsObservable()
                                   .ObserveOn(RxApp.MainThreadScheduler)
                                   .Subscribe(CreateNewFolder)
                                   .WithScope(Scope);

            // A refresh reloads the branch of the currently selected node rather than resetting to
            // the root; with no selection it falls back to the root.
            _refreshFoldersButton.AsObservable()
                                 .Subscribe(_ =>
                                 {
                                     App.AddHealthMetric(HealthMetrics.CloudPicker.UserRefresh);
                                     // The returned task is not awaited; LoadAsync catches and
                                     // logs its own exceptions.
                                     LoadAsync(ViewModel.SelectedNodeId);
                                 })
                                 .WithScope(Scope);

            // Keeps the spinner in step with the view model's Refreshing flag; the switch to the
            // main scheduler is needed because the flag can change during a background load.
            ViewModel.ObservableForPropertyValue(x => x.Refreshing)
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Subscribe(isRefreshing =>
                     {
                         if (isRefreshing)
                         {
                             _loadingIndicator.StartAnimation(this);
                         }
                         else
                         {
                             _loadingIndicator.StopAnimation(this);
                         }
                     })
                     .WithScope(Scope);
        }

        private void CreateNewFolder(Unit unit)
        {
            // A new folder needs a parent, so nothing happens until some node is selected.
            if (string.IsNullOrEmpty(ViewModel.SelectedNodeId))
            {
                return;
            }

            var createCloudFolderViewController = new CreateCloudFolderViewController(ViewModel.SelectedNodeId);
            var createCloudFolderPopover = new NSWindow
            {
                ContentView = createCloudFolderViewController.View,
                StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                PreventsApplicationTerminationWhenModal = false,
                Title = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_title
            };
            // Sizes the dialog window to 540 by 240 points.
            createCloudFolderPopover.SetFrame(new CGRect(0, 0, 540, 240), true);

            // If the scope is gone, there is nothing to attach the subscription to, so the dialog
            // is not shown.
            if (Scope == null || Scope.IsDisposed)
            {
                return;
            }

            // Each id the dialog reports is loaded and selected, so a new folder appears in the
            // list and is highlighted right away.
            createCloudFolderViewController.FolderCreation
                                           .Subscribe(newFolderNodeId => LoadAsync(newFolderNodeId))
                                           .WithScope(Scope);

            // Shows the dialog as a sheet attached to the picker's window; the completion handler
            // does nothing.
            View.Window.BeginSheet(createCloudFolderPopover, _ => { });
        }
        
        /// <summary>
        /// Loads the branch for selectedNodeId, or the root branch when it is null or empty, and
        /// applies it on the main thread. Callers run it from the thread pool or from the UI, and
        /// none of them await it.
        /// </summary>
        protected async Task LoadAsync([AllowNull] string selectedNodeId = null)
        {
            try
            {
                // Example: a row click starts load 3 while load 2 is still fetching. When load 2
                // finishes, 2 no longer equals _loadVersion (3), so its result is dropped and only
                // load 3 updates the table.
                var version = Interlocked.Increment(ref _loadVersion);
                NodeBranch branch;
                if (string.IsNullOrEmpty(selectedNodeId))
                {
                    // With no target node, the view model is refreshed first, so the root branch
                    // reflects current data.
                    await ViewModel.Refresh();
                    branch = await ViewModel.GetRootBranch().ConfigureAwait(false);

                    // Do not change or refactor it in view model since view model and platform layer are designed to be separated. 
                    selectedNodeId = branch[0].Node.NodeId;
                }
                else
                {
                    // ConfigureAwait(false) lets the rest of the work continue off the UI thread;
                    // every UI change below goes through InvokeOnMainThread.
                    branch = await ViewModel.GetNodeBranch(selectedNodeId).ConfigureAwait(false);
                }

                InvokeOnMainThread(() =>
                {
                    // The column is null before AddContentView has run and after Dispose, so the
                    // table is not touched in either state.
                    if (_folderListColumn == null) return;

                    // Only the most recently started load is applied.
                    if (version != Volatile.Read(ref _loadVersion)) return;
                    // The view model and the table see the same branch instance.
                    ViewModel.SelectedNodeBranch = _data = branch;

                    // Reload the entire tree from root.
                    _foldersTableView.ReloadData();
                    // Flags the scroll view to update its constraints after the row count may have
                    // changed.
                    _folderListContainer.NeedsUpdateConstraints = true;
                    ViewModel.SelectedNodeId = selectedNodeId;
                    // Selects the loaded node's row, found through its index in the new branch,
                    // without extending any existing selection.
                    _foldersTableView.SelectRow(_data.IndexOf(selectedNodeId), false);
                });
            }
            catch (Exception ex)
            {
                // Errors from loading or from queuing the UI update are logged and otherwise
                // ignored, and the table keeps its previous contents.
                App.Logger.Error(ex, "Failed to load data for cloud folder picker and update the UI");
            }
        }

        [Export("numberOfRowsInTableView:")]
        public nint GetRowCount([AllowNull] NSTableView tableView)
        {
            if (tableView == null) throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");

            // Returns zero rows until the first branch has loaded.
            return _data?.TotalItems ?? 0;
        }

        [Export("tableView:objectValueForTableColumn:row:")]
        [return:AllowNull]
        public NSObject GetObjectValue([AllowNull] NSTableView tableView, [AllowNull] NSTableColumn tableColumn, nint row)
        {
            if (tableView == null) throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            if (tableColumn == null) throw new ArgumentNullException(nameof(tableColumn), "[NullGuard] tableColumn is null.");
            
            // Returns the whole branch object for any row; throws if no branch has loaded yet.
            return _data ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Foundation.NSObject Amazon.CloudDrive.UI.DriveWindow.PickerViews.FolderPickerViewController::GetObjectValue(AppKit.NSTableView,AppKit.NSTableColumn,System.nint)' is null.");
        }

        [Export("tableView:viewForTableColumn:row:")]
        [CanBeNull]
        public NSView GetViewForItem([AllowNull] NSTableView tableView, [AllowNull] NSTableColumn tableColumn, nint row)
        {
            if (tableView == null) throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            if (tableColumn == null) throw new ArgumentNullException(nameof(tableColumn), "[NullGuard] tableColumn is null.");
            
            // Narrows the native row index to int, since the branch indexer takes an int.
            int index = (int) row;

            PathNode data;
            try
            {
                data = _data[index];
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException ||
                                      e is IndexOutOfRangeException)
            {
                // A row outside the branch, for example while the table still holds a count from
                // before a reload, yields no view instead of an exception.
                return null;
            }

            // Reuses a cell from the table when one of the right type is available, and otherwise
            // creates a new one.
            var tableCell = tableView.MakeView("folderListRow", this) as FolderListTableCell ?? new FolderListTableCell();

            // The root gets a fixed localized name, and a node with no name gets a placeholder;
            // otherwise the path node's own name is shown.
            if (data.Node.IsRoot)
            {
                tableCell.FolderName = Strings.clouddrive_desktop_clouddrivepicker_rootfoldername;
            }
            else if (data.Node.Name == null)
            {
                tableCell.FolderName = Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;
            }
            else
            {
                tableCell.FolderName = data.Name;
            }

            // Uses the selected-folder icon only for the row that is selected at the time the cell
            // is built.
            tableCell.IconImage = tableView.SelectedRow == row ? FolderSelectedIcon : FolderNotSelectedIcon;
            tableCell.Depth = data.Depth;
            // The cell keeps a reference to the path node it displays.
            tableCell.PathNode = data;

            return tableCell;
        }

        [Export("tableView:shouldSelectRow:")]
        public bool ShouldSelectRow([AllowNull] NSTableView tableView, nint row)
        {
            if (tableView == null) throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            // Records the clicked node first, so a refresh during the load targets the same node.
            ViewModel.SelectedNodeId = _data[(int) row].Node.NodeId;
            // Loads the clicked node's branch in the background; when it completes, the table
            // reloads and selects that node again by id.
            Task.Run(()=>LoadAsync(ViewModel.SelectedNodeId));
            // Every row is allowed to be selected.
            return true;
        }

        /// <summary>
        /// Images are loaded once and shared by every picker instance.
        /// </summary>
        private static readonly NSImage FolderNotSelectedIcon = NSImage.ImageNamed("folder-icon-default-lgray24");
        private static readonly NSImage FolderSelectedIcon = NSImage.ImageNamed("folder-icon-selected-dgray24");

        private static readonly FolderListTableCell _rootFolderTableCell = new FolderListTableCell
        {
            IconImage =  FolderSelectedIcon,
            FolderName = Strings.clouddrive_desktop_clouddrivepicker_rootfoldername,
            Depth = 0
        };

        [Export("tableView:rowViewForRow:")]
        public NSTableRowView CoreGetRowView([AllowNull] NSTableView tableView, nint row)
        {
            if (tableView == null) throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            
            // Asks the table for a reusable row view with the identifier set when a row view is
            // created below.
            var rowView =  (FolderListTableRowView) tableView.MakeView(RowViewIdentifier, this);

            if (rowView == null)
            {
                rowView = new FolderListTableRowView { Identifier = RowViewIdentifier };
            }

            // Reset is called on both reused and new row views before they are returned.
            rowView.Reset();

            return rowView ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.DriveWindow.PickerViews.FolderPickerViewController::CoreGetRowView(AppKit.NSTableView,System.nint)' is null.");
        }

        protected override void Dispose(bool disposing)
        {
            // Native views are disposed only on an explicit dispose, not during finalization.
            if (disposing)
            {
                _refreshFoldersButton?.Dispose();
                _loadingIndicator?.Dispose();
                _folderListContainer?.Dispose();
                _foldersTableView?.Dispose();
                _folderListColumn?.Dispose();
            }

            // The fields are cleared in both cases; clearing _folderListColumn makes any load that
            // finishes later skip its UI update.
            _refreshFoldersButton = null;
            _loadingIndicator = null;
            _folderListContainer = null;
            _foldersTableView = null;
            _folderListColumn = null;

            base.Dispose(disposing);
        }
    }
}
