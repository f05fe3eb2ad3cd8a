/*
 * Shows the folder tree for choosing which folders sync and keeps it in step with the window view
 * model. LoadView sets text and styles the link-like buttons, wires clicks to intents and view
 * model changes to reloads, and then installs the data source. The data source reads the tree
 * straight from the view model's SyncFolders and each item's Children. For each row, GetView binds
 * the checkbox both ways to the item's nullable IsChecked, where null shows as the mixed state.
 * Window-wide subscriptions live in _scope and end on Dispose; each row's subscriptions live in
 * its view's Scope and end when the view is reused.
 */
namespace Amazon.CloudDrive.UI.SelectiveSync
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using AppKit;
    using Amazon.CloudDrive.Controls;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Resources;
    using Amazon.CloudDrive.UI.Helpers;
    using Amazon.CloudDrive.UI.Intents;
    using Foundation;
    using JetBrains.Annotations;
    using ReactiveUI;

    [Register(nameof(SelectiveSyncViewController))]
    public class SelectiveSyncViewController : NSViewController, INSOutlineViewDelegate
    {
        /// <summary>
        /// Must match the identifier of the cell view in the interface file, or MakeView finds no
        /// view to create or reuse.
        /// </summary>
        private const string CellIdentifier = "FolderCell";

        public SelectiveSyncViewController([NotNull]
                                           SelectiveSyncWindowViewModel viewModel)
            : base("SelectiveSyncView", null)
        {
            _viewModel = viewModel;
        }

        public SelectiveSyncViewController([NotNull]
                                           NSCoder coder,
                                           [NotNull]
                                           SelectiveSyncWindowViewModel viewModel)
            : base(coder)
        {
            _viewModel = viewModel;
        }

        public SelectiveSyncViewController(IntPtr handle,
                                           [NotNull]
                                           SelectiveSyncWindowViewModel viewModel)
            : base(handle)
        {
            _viewModel = viewModel;
        }

        //--------------------------------------------------------------

        public override void LoadView()
        {
            // Loads the interface file first so that the outlets below are connected before they
            // are touched.
            base.LoadView();

            Header.StringValue     = Strings.clouddrive_desktop_selectivesyncwindow_header;
            SelectiveSyncInfo.StringValue = Strings.clouddrive_desktop_selectivesyncwindow_info;

            CancelButton.Title     = Strings.clouddrive_desktop_cancel;
            UpdateButton.Title     = Strings.clouddrive_desktop_selectivesyncwindow_sync;

            SelectAllButton.Title  = Strings.clouddrive_desktop_selectivesyncwindow_selectall;
            // The two link buttons get the same settings: no border, an underline, colours for the
            // normal and hover states, and a pointing-hand cursor.
            SelectAllButton.Alignment = NSTextAlignment.Center;
            SelectAllButton.Bordered = false;
            SelectAllButton.UnderlineStyle = NSUnderlineStyle.Single;
            SelectAllButton.NormalColor = UIExtensions.NormalFontColor;
            SelectAllButton.HoverColor = UIExtensions.LightFontColor;
            SelectAllButton.Cursor = NSCursor.PointingHandCursor;
            SelectAllButton.Font = NSFont.FromFontName("Helvetica", 11);
            SelectAllButton.TranslatesAutoresizingMaskIntoConstraints = false;

            DeselectAllButton.Title  = Strings.clouddrive_desktop_selectivesyncwindow_selectnone;
            DeselectAllButton.Alignment = NSTextAlignment.Center;
            DeselectAllButton.Bordered = false;
            DeselectAllButton.UnderlineStyle = NSUnderlineStyle.Single;
            DeselectAllButton.NormalColor = UIExtensions.NormalFontColor;
            DeselectAllButton.HoverColor = UIExtensions.LightFontColor;
            DeselectAllButton.Cursor = NSCursor.PointingHandCursor;
            DeselectAllButton.Font = NSFont.FromFontName("Helvetica", 11);
            DeselectAllButton.TranslatesAutoresizingMaskIntoConstraints = false;

            // Subscriptions are set up before the data source is assigned, so a reload from the
            // first IsLoading value already has a controller to call.
            WireEvents();

            // The data source keeps only the view model and reads the collections on every query,
            // so ReloadData is enough to show any changes.
            OutlineView.DataSource = new SelectiveSyncDataSource(_viewModel);
            OutlineView.Delegate = this;
        }

        [Export("outlineView:viewForTableColumn:item:")]
        public NSView GetView(NSOutlineView             outlineView,
                              NSTableColumn             tableColumn,
                              NSObject                  item)
        {
            // MakeView may return a view that showed another item earlier, which is why its old
            // scope is cleared next.
            var cellView         = outlineView.MakeView(CellIdentifier, this) as SelectiveSyncTableCellView;

            // Disposing the old scope removes the handlers that the view still had on its previous
            // folder. Without this, events from that folder would overwrite this row's checkbox.
            cellView.Scope?.Dispose();
            cellView.Scope = new CompositeDisposable();

            var folder = (FolderTreeItem)item;
            // A null name is shown with the fallback string for an unnamed folder.
            cellView.Label.StringValue = folder.Name ?? Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;

            //Bind the state
            cellView.CheckBox.AllowsMixedState = true;
            // Mixed is allowed so that a null IsChecked (some children checked, some not) can be
            // shown. GetCheckState maps true, false and null to On, Off and Mixed.
            cellView.CheckBox.State = GetCheckState(folder);

            //Bind the children so we refresh our state immediately if it should toggle in response to a new child
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h =>
                                                                                                               {
                                                                                                                   // Only Add actions pass the filter below, and Sample
                                                                                                                   // lets through at most one event per 250 ms window.
                                                                                                                   // A burst of added children therefore causes a
                                                                                                                   // single reload, and removals or resets cause none
                                                                                                                   // here.
                                                                                                                   folder.Children.CollectionChanged += h;
                                                                                                               },
                                                                                                               h =>
                                                                                                               {
                                                                                                                   folder.Children.CollectionChanged -= h;
                                                                                                               })
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Where(e => e.EventArgs.Action == NotifyCollectionChangedAction.Add)
                      .Sample(TimeSpan.FromMilliseconds(250))
                      .Subscribe(e => OnCollectionChanged(e.Sender,
                                                          e.EventArgs))
                      .WithScope(cellView.Scope);

            // Bind the IsChecked property to the state of the checkbox.
            folder.ObservableForProperty(x => x.IsChecked)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Subscribe(e =>
                   {
                       // Refreshes the checkbox from the folder whenever IsChecked changes, for
                       // example when Select All or a change to a parent or child updates it.
                       cellView.CheckBox.State = GetCheckState(folder);
                   })
                  .WithScope(cellView.Scope);

            // Bind the state of the checkbox to IsChecked property.
            cellView.CheckBox
                     .AsObservable()
                     .Subscribe(_ =>
                      {
                          // If the checkbox is clicked cycle the state from "Off" to "On" as we don't perform any mixed states.
                          // Prior to ventura it toggled between Unchecked and Checked like the checkbox html element, however
                          // we've changed it to prevent mixed state bugs.
                          if (cellView.CheckBox.State == NSCellStateValue.Mixed)
                          {
                              cellView.CheckBox.State = NSCellStateValue.On;
                          }

                          // After the Mixed check above, the state is On or Off, so IsChecked is
                          // set to true or false here and never to null.
                          folder.IsChecked = GetSyncState(cellView.CheckBox.State);
                      })
                     .WithScope(cellView.Scope);

            return cellView;
        }

        [Export("outlineView:shouldExpandItem:")]
        public bool ShouldExpandItem(NSOutlineView outlineView,
                                     NSObject      item)
        {
            // We will set our IsExpanded property to true here to ensure that if it has children populated
            // after checking state that it will immediately show them.
            ((FolderTreeItem)item).IsExpanded = true;
            // Expansion is never refused; the only effect is the IsExpanded flag set on the item.
            return true;
        }

        //--------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Ends the window-wide subscriptions made in WireEvents, including the handler on
            // SyncFolders and the IsLoading watcher.
            _scope.Dispose();
        }

        //--------------------------------------------------------------

        private void WireEvents()
        {
            // Every subscription made below is added to this scope, so one Dispose removes all of
            // them.
            _scope = new CompositeDisposable();

            // Cancel and Sync both publish the same close intent; this class does not tell the two
            // buttons apart.
            CancelButton
               .AsObservable()
               .PublishIntent<CloseSelectiveSyncWindowIntent>()
               .WithScope(_scope);

            UpdateButton
               .AsObservable()
               .PublishIntent<CloseSelectiveSyncWindowIntent>()
               .WithScope(_scope);

            // Reloads the whole outline when root folders are added. The Add filter and the 250 ms
            // sampling work as they do for each row's children.
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h =>
                                                                                                               {
                                                                                                                   _viewModel.SyncFolders.CollectionChanged += h;
                                                                                                               },
                                                                                                               h =>
                                                                                                               {
                                                                                                                   _viewModel.SyncFolders.CollectionChanged -= h;
                                                                                                               })
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Where(e => e.EventArgs.Action == NotifyCollectionChangedAction.Add)
                      .Sample(TimeSpan.FromMilliseconds(250))
                      .Subscribe(e => OnCollectionChanged(e.Sender,
                                                          e.EventArgs))
                      .WithScope(_scope);

            // Emits each new IsLoading value. While it is true the spinner runs and Sync is
            // disabled, so the selection cannot be sent before the tree has loaded.
            _viewModel.ObservableForPropertyValue(vm => vm.IsLoading)
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(loading =>
                       {
                        if (loading)
                        {
                            Spinner.StartAnimation(this);
                        }
                        else
                        {
                            Spinner.StopAnimation(this);
                        }

                        // Reloading on both edges shows an empty or partial tree while loading,
                        // and the full tree once loading ends.
                        OutlineView.ReloadData();
                        UpdateButton.Enabled = !loading;
                      })
                      .WithScope(_scope);

            // Select All and Select None publish the same intent type, with true and false as the
            // target state. The view model is expected to set IsChecked on the items, and the
            // per-row IsChecked bindings then update the boxes.
            SelectAllButton.AsObservable()
                            .PublishIntent(() => new SelectiveSyncWindowToggleFolderStateIntent(true))
                            .WithScope(_scope);

            DeselectAllButton.AsObservable()
                            .PublishIntent(() => new SelectiveSyncWindowToggleFolderStateIntent(false))
                            .WithScope(_scope);
        }

        /// <summary>
        /// The sender and arguments are ignored; every accepted change reloads the whole outline.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OutlineView.ReloadData();
        }

        /// <summary>
        /// Example: true gives On, false gives Off, and null gives Mixed, which shows a folder
        /// whose selection is partial.
        /// </summary>
        private NSCellStateValue GetCheckState(FolderTreeItem folderItem)
        {
            if (folderItem.IsChecked == true)
            {
                return NSCellStateValue.On;
            }

            if (folderItem.IsChecked == false)
            {
                return NSCellStateValue.Off;
            }

            return NSCellStateValue.Mixed;
        }

        /// <summary>
        /// The inverse of GetCheckState: On gives true, Off gives false, and Mixed gives null.
        /// </summary>
        private bool? GetSyncState(NSCellStateValue state)
        {
            if (state == NSCellStateValue.On) return true;
            if (state == NSCellStateValue.Off) return false;

            return null;
        }

        //--------------------------------------------------------------

        #region Outlets ------------------------------------------------

        [Outlet]
        private NSButton CancelButton { get; set; }

        [Outlet]
        private CustomCursorButton DeselectAllButton { get; set; }

        [Outlet]
        private NSTextField Header { get; set; }

        [Outlet]
        private NSOutlineView OutlineView { get; set; }

        [Outlet]
        private CustomCursorButton SelectAllButton { get; set; }

        [Outlet]
        private NSTextField SelectiveSyncInfo { get; set; }

        [Outlet]
        private NSProgressIndicator Spinner { get; set; }

        [Outlet]
        private NSButton UpdateButton { get; set; }

        //--------------------------------------------------------------

        private void ReleaseDesignerOutlets()
        {
            // Each outlet is disposed only if it is set and is then cleared, so a second call
            // skips the ones already released.
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }

            if (SelectiveSyncInfo != null)
            {
                SelectiveSyncInfo.Dispose();
                SelectiveSyncInfo = null;
            }

            if (Header != null)
            {
                Header.Dispose();
                Header = null;
            }

            if (OutlineView != null)
            {
                OutlineView.Dispose();
                OutlineView = null;
            }

            if (Spinner != null)
            {
                Spinner.Dispose();
                Spinner = null;
            }

            if (UpdateButton != null)
            {
                UpdateButton.Dispose();
                UpdateButton = null;
            }

            if (SelectAllButton != null)
            {
                SelectAllButton.Dispose();
                SelectAllButton = null;
            }

            if (DeselectAllButton != null)
            {
                DeselectAllButton.Dispose();
                DeselectAllButton = null;
            }
        }

        #endregion Outlets ---------------------------------------------

        #region Fields -------------------------------------------------

        private SelectiveSyncWindowViewModel _viewModel;
        private CompositeDisposable _scope;

        #endregion Fields ----------------------------------------------
    }

    /// <summary>
    /// Backs the outline view from the view model's tree. A null item means the invisible root,
    /// whose children are SyncFolders; any other item is a FolderTreeItem whose children come from
    /// its Children collection.
    /// </summary>
    class SelectiveSyncDataSource : NSOutlineViewDataSource
    {
        public SelectiveSyncDataSource(SelectiveSyncWindowViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, [CanBeNull]
                                          NSObject     item)
        {
            if (item == null)
            {
                // childIndex comes from the outline view and is below the count last returned by
                // GetChildrenCount for the same parent.
                return _viewModel.SyncFolders[(int) childIndex];
            }

            return ((FolderTreeItem) item).Children[(int) childIndex];
        }

        public override nint GetChildrenCount(NSOutlineView outlineView   ,
                                              [CanBeNull]NSObject item)
        {
            //This method is called a lot so we cut it off as quickly as possible.
            if (item == null)
            {
                return _viewModel.SyncFolders.Count; //return root count
            }

            return ((FolderTreeItem) item).Children.Count;
        }

        public override bool ItemExpandable(NSOutlineView outlineView,
                                            [CanBeNull]
                                            NSObject item)
        {
            if (item == null)
            {
                // The root itself is never shown as a row, so it is not treated as expandable.
                return false;
            }

            // A folder whose children have not arrived yet shows no disclosure control. It gains
            // one after a child is added and the sampled reload runs.
            return ((FolderTreeItem) item).Children.Count > 0;
        }

        private readonly SelectiveSyncWindowViewModel _viewModel;
    }
}
