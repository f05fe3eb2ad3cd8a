/*
 * Shows one page, of at most PageSize (1000) records, from a transfer database as TransferItems
 * and keeps that page current. UpdateDatabase rebuilds the page from the subclass's GetRecords
 * under the status filter. ApplyUpdate and RemoveItems change the page in place, and progress
 * events reach Processing items by file path. TransferItems and _itemsById are accessed here only
 * under _itemsLock, which is also given to the binding layer. Changing SelectedFilter or
 * SelectedPage reloads at once; requery events reload only while loading is not suspended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MultipartUpload;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// A page of a transfer database's records as items, filtered by status. Live status events
    /// update the shown items; they are ignored while loading is suspended (the default, until
    /// the owning tab is shown).
    /// </summary>
    public abstract class TransferItemsViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Also limits how many new items ApplyUpdate adds to a page.
        /// </summary>
        protected const int PageSize = 1000;

        /// <summary>
        /// Given to the binding layer for TransferItems, and taken by each method here that reads
        /// or changes TransferItems or _itemsById.
        /// </summary>
        protected readonly object _itemsLock = new object();
        private readonly ITransferDatabase _db;
        private readonly IBindingOperations _bindingOperations;
        /// <summary>
        /// Finds the shown item for a record id. If two records share an id, only the last item is
        /// kept.
        /// </summary>
        private readonly Dictionary<long, TransferItem> _itemsById = new Dictionary<long, TransferItem>();
        /// <summary>
        /// With a count of one, a reload that finds the semaphore taken returns instead of waiting.
        /// </summary>
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        private readonly CompositeDisposable _baseScope = new CompositeDisposable();
        private TransferItemFilter _selectedFilter;
        /// <summary>
        /// Starts true, so requery and progress events are ignored until the owner sets it false.
        /// Setting it false does not start a reload.
        /// </summary>
        private bool _transferItemsLoadSuspended = true;
        private bool _transferItemsLoading;
        private int _selectedPage = 1;
        private int _totalPages;

        protected TransferItemsViewModel(ITransferDatabase db, IObservable<ICloudDriveEvent> events,
            IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers, IBindingOperations bindingOperations,
            IEventService eventService, IPartCoordinator partCoordinator)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _bindingOperations = bindingOperations ?? throw new ArgumentNullException(nameof(bindingOperations));
            EventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            PartCoordinator = partCoordinator ?? throw new ArgumentNullException(nameof(partCoordinator));
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));

            TransferItems = new RangeObservableCollection<TransferItem>();
            // Dispose undoes this after emptying the collection.
            _bindingOperations.EnableCollectionSynchronization(TransferItems, _itemsLock);

            // Only requeries whose source is this view model's database, compared by reference,
            // are handled, and only while not suspended. The reload runs on the task pool.
            events.OfType<TransferDatabaseRequerySuggestedEvent>()
                .Where(e => e.Source == _db && !TransferItemsLoadSuspended)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => UpdateDatabase())
                .WithScope(_baseScope);

            // Progress is applied on the thread that publishes it.
            performanceEvents.OfType<FileTransferProgressEvent>()
                .Where(_ => !TransferItemsLoadSuspended)
                .Subscribe(UpdateProgress)
                .WithScope(_baseScope);
        }

        public IEventService EventService { get; }

        protected IPartCoordinator PartCoordinator { get; }

        public RangeObservableCollection<TransferItem> TransferItems { get; }

        public TransferItemFilter SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                // An unchanged filter returns before the page is reset.
                if (_selectedFilter == value)
                {
                    return;
                }

                RaiseAndSetIfChanged(ref _selectedFilter, value);
                // A new filter goes back to page 1. The field is set directly and SelectedPage is
                // raised by hand, so the SelectedPage setter's own reload does not also run.
                _selectedPage = 1;
                RaisePropertyChanged(nameof(SelectedPage));
                UpdateDatabase();
            }
        }

        public bool TransferItemsLoadSuspended
        {
            get => _transferItemsLoadSuspended;
            set => RaiseAndSetIfChanged(ref _transferItemsLoadSuspended, value);
        }

        public bool TransferItemsLoading
        {
            get => _transferItemsLoading;
            private set => RaiseAndSetIfChanged(ref _transferItemsLoading, value);
        }

        /// <summary>
        /// 1-based; setting it loads that page.
        /// </summary>
        public int SelectedPage
        {
            get => _selectedPage;
            set
            {
                if (_selectedPage == value)
                {
                    return;
                }

                RaiseAndSetIfChanged(ref _selectedPage, value);
                // The reload runs at once on the caller's thread.
                UpdateDatabase();
            }
        }

        public int TotalPages
        {
            get => _totalPages;
            private set => RaiseAndSetIfChanged(ref _totalPages, value);
        }

        public abstract ViewModelAssociatedWith ViewModelAssociatedWith { get; }

        public abstract string ViewLinkText { get; }

        public abstract void ViewItem(IDisplayItem item);

        public abstract TransferItem GetTransferItem(ITransferRecord transferRecord);

        protected abstract IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = null);

        public void ExecuteInLock(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            lock (_itemsLock)
            {
                action();
            }
        }

        /// <summary>
        /// Reloads the selected page from the database. A reload already running makes this call
        /// return at once.
        /// </summary>
        protected void UpdateDatabase()
        {
            // Wait(TimeSpan.Zero) tries without blocking. While another reload runs it returns
            // false, and this request is dropped, not queued.
            if (!_updateLock.Wait(TimeSpan.Zero))
            {
                return;
            }

            try
            {
                TransferItemsLoading = true;
                // A null result is treated as no records.
                var records = GetRecords(StatusUiToTransferDatabaseMappings.ToTransferStatusFilter(SelectedFilter)) ?? new ITransferRecord[0];
                // Rounds up: 0 records give 0 pages, 1000 give 1 and 1001 give 2.
                TotalPages = (records.Count + PageSize - 1) / PageSize;
                // A page past the last one is clamped. For example, page 5 with 2001 records
                // becomes page 3, and with 0 records the page becomes 1 while TotalPages stays 0.
                if (_selectedPage > Math.Max(TotalPages, 1))
                {
                    _selectedPage = Math.Max(TotalPages, 1);
                    RaisePropertyChanged(nameof(SelectedPage));
                }

                // The items are built outside the lock. Page 3 takes records 2000 to 2999.
                var items = records.Skip((_selectedPage - 1) * PageSize).Take(PageSize).Select(GetTransferItem).ToList();
                lock (_itemsLock)
                {
                    // The old items are disposed before they are removed.
                    foreach (var old in TransferItems)
                    {
                        old.Dispose();
                    }

                    TransferItems.Clear();
                    _itemsById.Clear();
                    foreach (var item in items)
                    {
                        _itemsById[item.Id] = item;
                    }

                    TransferItems.AddRange(items);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // Runs on every path after a successful Wait, so the semaphore is released and the
                // loading flag cleared even when loading throws.
                TransferItemsLoading = false;
                _updateLock.Release();
            }
        }

        /// <summary>
        /// Replaces the shown item of the record, adds it when new and matching the filter, and
        /// drops it when it no longer matches.
        /// </summary>
        protected void ApplyUpdate(ITransferEvent record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // Worked out from the current filter before the lock is taken.
            var included = StatusUiToTransferDatabaseMappings.Includes(SelectedFilter, record.Status);
            lock (_itemsLock)
            {
                if (_itemsById.TryGetValue(record.Id, out var old))
                {
                    // If the mapped item is not in the collection, the index is -1 and the removal
                    // branch runs.
                    var index = TransferItems.IndexOf(old);
                    _itemsById.Remove(record.Id);
                    // A record that still matches replaces its item at the same position, so the
                    // page keeps its order. A record that no longer matches is removed.
                    if (included && index >= 0)
                    {
                        var item = GetTransferItem(record);
                        _itemsById[record.Id] = item;
                        TransferItems[index] = item;
                    }
                    else
                    {
                        TransferItems.Remove(old);
                    }

                    // The old item is disposed in both branches.
                    old.Dispose();
                }
                else if (included && TransferItems.Count < PageSize)
                {
                    // A new matching record is appended only while the page holds fewer than
                    // PageSize items; otherwise it is not shown.
                    var item = GetTransferItem(record);
                    _itemsById[record.Id] = item;
                    TransferItems.Add(item);
                }
            }
        }

        protected void RemoveItems(IEnumerable<long> ids)
        {
            if (ids == null) throw new ArgumentNullException(nameof(ids));

            lock (_itemsLock)
            {
                foreach (var id in ids)
                {
                    // Ids that are not on the page are skipped.
                    if (_itemsById.TryGetValue(id, out var item))
                    {
                        _itemsById.Remove(id);
                        TransferItems.Remove(item);
                        item.Dispose();
                    }
                }
            }
        }

        private void UpdateProgress(FileTransferProgressEvent progress)
        {
            lock (_itemsLock)
            {
                foreach (var item in TransferItems)
                {
                    // Every Processing item whose path equals the event's path is given the event,
                    // not just the first one.
                    if (item.Status == TransferStatus.Processing && item.FullPath == progress.FilePath)
                    {
                        item.SubscribeForProgress(progress);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Event subscriptions end first; then the items are disposed and cleared under the
                // lock.
                _baseScope.Dispose();
                lock (_itemsLock)
                {
                    foreach (var item in TransferItems)
                    {
                        item.Dispose();
                    }

                    TransferItems.Clear();
                    _itemsById.Clear();
                }

                // Collection synchronization is turned off last, after the collection has been
                // emptied.
                _bindingOperations.DisableCollectionSynchronization(TransferItems);
            }

            base.Dispose(disposing);
        }
    }
}
