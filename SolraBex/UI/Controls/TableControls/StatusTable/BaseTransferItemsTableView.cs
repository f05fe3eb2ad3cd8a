/*
 * Base NSTableView that shows a RangeObservableCollection of display items and reloads when that
 * collection changes. Construction runs InitializeTableView and then CreateTableColumns, both
 * overridable. LoadTable must be called next. It stores the collection, builds the data source and
 * then the delegate, subscribes to changes, and does a first reload. Change notifications are
 * sampled every 0.35 seconds and handled on the main-thread scheduler, so a burst of changes
 * causes at most one full reload per interval.
 */
using System;
using System.Collections.Specialized;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class BaseTransferItemsTableView<TDisplayItem> : NSTableView
        where TDisplayItem : IDisplayItem
    {
        protected BaseTransferItemsTableView(CGRect baseRect)
            : base(baseRect)
        {
            Initialize();

            // When UIExtensions.IsBigSur reports true, the table switches to the plain style. Both
            // constructors repeat this step.
            if (UIExtensions.IsBigSur())
            {
                Style = NSTableViewStyle.Plain;
            }
        }

        protected BaseTransferItemsTableView()
        {
            Initialize();

            if (UIExtensions.IsBigSur())
            {
                Style = NSTableViewStyle.Plain;
            }
        }

        public virtual void LoadTable(RangeObservableCollection<TDisplayItem> displayItems)
        {
            if (displayItems == null)
            {
                throw new ArgumentNullException(nameof(displayItems), "[NullGuard] displayItems is null.");
            }

            _displayItems = displayItems;

            // The data source is created first so it already exists when a subclass's
            // CreateTableViewDelegate runs.
            CreateTableViewDataSource();
            CreateTableViewDelegate();

            // The subscription is wired before the first reload. A change that arrives right after
            // loading is then still caught by a later sampled reload.
            WireTransferItems();

            UpdateDataSourceAndReloadData(_displayItems);
        }
        
        protected virtual void InitializeTableView()
        {
            AllowsColumnResizing = true;
            AllowsColumnReordering = false;
            // Clears any registered drag types, so the table does not act as a drop target.
            UnregisterDraggedTypes();

            RowHeight = 44;
        }

        protected virtual void CreateTableViewDataSource()
        {
            // One new data source is assigned both to the table and to the field that the reload
            // and dispose paths use. Its Data refers to the same collection that LoadTable stored.
            DataSource =
                DisplayItemsTableDataSource =
                    new DisplayItemsTableViewDataSource<TDisplayItem> {Data = _displayItems};
        }

        protected abstract void CreateTableColumns();

        protected abstract void CreateTableViewDelegate();

        private void Initialize()
        {
            InitializeTableView();
            CreateTableColumns();
        }

        protected void WireTransferItems()
        {
            // Both earlier scopes are disposed first, so calling this again replaces the
            // subscription instead of adding a second one.
            _collectionChangedScope?.Dispose();
            _collectionChangedScope = null;
            _scope?.Dispose();
            _scope = null;
            _scope = new CompositeDisposable();
            _collectionChangedScope = new SerialDisposable();
            // The serial disposable sits inside the composite scope, so disposing _scope also ends
            // the collection subscription.
            _scope.Add(_collectionChangedScope);
            // Sample emits the latest change at most once per 0.35 s window, and only if a change
            // happened in that window. The handler ignores the event details and reloads the whole
            // collection on the main thread.
            _collectionChangedScope.Disposable = (from update in Observable
                                                                .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                                                                    h => _displayItems.CollectionChanged += h,
                                                                    h => _displayItems.CollectionChanged -= h)
                                                                .Sample(TimeSpan.FromSeconds(0.35))
                                                                .ObserveOn(RxApp.MainThreadScheduler)
                select update).Subscribe(e =>
            {
                UpdateDataSourceAndReloadData(_displayItems);
            }).WithScope(_scope);
        }

        /// <summary>
        /// Data is reassigned before the reload, so an override or caller can point the table at a
        /// different collection.
        /// </summary>
        protected virtual void UpdateDataSourceAndReloadData(RangeObservableCollection<TDisplayItem> displayItems)
        {
            DisplayItemsTableDataSource.Data = displayItems;
            ReloadData();
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
        }

        /// <summary>
        /// After every reload the last column is stretched to fill the remaining width.
        /// </summary>
        public override void ReloadData()
        {
            base.ReloadData();
            SizeLastColumnToFit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _collectionChangedScope?.Dispose();
                DisplayItemsTableDataSource?.Dispose();
            }

            _scope = null;
            _collectionChangedScope = null;
            DisplayItemsTableDataSource = null;
            base.Dispose(disposing);
        }

        protected RangeObservableCollection<TDisplayItem> _displayItems;
        protected DisplayItemsTableViewDataSource<TDisplayItem> DisplayItemsTableDataSource;
        private CompositeDisposable _scope;
        private SerialDisposable _collectionChangedScope;
    }
}
