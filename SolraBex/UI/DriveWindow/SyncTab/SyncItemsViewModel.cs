/*
 * Keeps a size-limited list of sync records, either in progress or failed, for the sync tab, in a
 * collection the UI reads under _itemsLock. A full reload reads the sync database when the filter
 * changes or loading is resumed. Reloads are skipped until cold boot completes and while another
 * reload is running. While not suspended, each sync status event replaces only the affected item
 * and keeps Processing items first, then Completing items, then the rest. Progress events attach
 * to the Processing items at the top. _transferItemsMapById mirrors TransferItems by record id so
 * an update can find and dispose the old item, and both change only under _itemsLock.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.SyncTab
{
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Infrastructure;
    using Amazon.CloudDrive.Services;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.Events.Models;
    using Amazon.CloudDrive.Services.FilesSync;
    using Amazon.CloudDrive.Services.FilesSync.Events;
    using Amazon.CloudDrive.Services.FilesSync.Model;
    using Amazon.CloudDrive.UI.Helpers;

    using JetBrains.Annotations;

    using Serilog.Events;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;

    public class SyncItemsViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Registered with the binding system, so UI reads of TransferItems and background writes
        /// from the task pool do not overlap.
        /// </summary>
        private readonly object _itemsLock = new object();
        /// <summary>
        /// Maps a record id to the item currently shown for it; every add or remove in
        /// TransferItems is paired with one here under _itemsLock.
        /// </summary>
        private readonly Dictionary<long, TransferItem> _transferItemsMapById;
        private readonly IColdBootStatus _coldBootStatus;
        private readonly IFilesSyncDatabase _db;
        private readonly IAppSettings _appSettings;
        private readonly IDisposable _scope;
        /// <summary>
        /// A one-slot semaphore taken with a zero timeout, so a reload requested while another runs
        /// is dropped rather than queued.
        /// </summary>
        private readonly SemaphoreSlim _updateLocked = new SemaphoreSlim(1, 1);
        private TransferItemFilter _selectedFilter;
        private bool _transferItemsLoading;
        /// <summary>
        /// Starts true so nothing loads and no events are applied until the view clears it.
        /// </summary>
        private bool _syncItemsLoadSuspended;

        public SyncItemsViewModel(IColdBootStatus coldBootStatus, IFilesSyncDatabase db, IAppSettings appSettings,
            IObservable<ITransferEvent> transferEvents, IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers,
            IBindingOperations bindingOperations)
        {
            _coldBootStatus = coldBootStatus ?? throw new ArgumentNullException(nameof(coldBootStatus));
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _transferItemsMapById = new Dictionary<long, TransferItem>();
            // Set through the field, so no property change fires and the initial filter triggers
            // no load by itself.
            _selectedFilter = TransferItemFilter.Syncing;
            _syncItemsLoadSuspended = true;
            AvailableFilters = new[] { TransferItemFilter.Syncing, TransferItemFilter.Failed };
            TransferItems = new RangeObservableCollection<TransferItem>();
            bindingOperations.EnableCollectionSynchronization(TransferItems, _itemsLock);

            // A filter change or the tab being shown reloads the list; while shown, sync status
            // changes update single items and progress events feed the items in progress.
            _scope = new CompositeDisposable(
                this.ObservableForPropertyValue(x => x.SelectedFilter).ToUnit()
                    .Merge(this.ObservableForPropertyValue(x => x.SyncItemsLoadSuspended).ToUnit())
                    .Where(_ => !SyncItemsLoadSuspended)
                    .ObserveOn(schedulers.TaskpoolScheduler)
                    .Subscribe(_ => UpdateDatabase()),
                transferEvents.OfType<SyncStatusEvent>()
                    .Where(_ => !SyncItemsLoadSuspended && !TransferItemsLoading)
                    .ObserveOn(schedulers.TaskpoolScheduler)
                    .Select(e => _db.GetFileByLocalPath(e.Path))
                    .Where(record => record != null)
                    .Subscribe(ApplyUpdate),
                performanceEvents.OfType<FileTransferProgressEvent>()
                    .Where(_ => !SyncItemsLoadSuspended)
                    .Subscribe(UpdateProgressAndRemainingTime));
        }

        /// <summary>
        /// Stops all subscriptions before disposing the shown items under the lock; the items stay
        /// in the collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _scope?.Dispose();

            lock(_itemsLock)
            {
                foreach(var item in TransferItems)
                {
                    item.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        public IReadOnlyCollection<TransferItemFilter> AvailableFilters { get; private set; }

        public TransferItemFilter SelectedFilter
        {
            get => _selectedFilter;
            set => this.RaiseAndSetIfChanged(ref _selectedFilter, value);
        }

        public RangeObservableCollection<TransferItem> TransferItems { get; }

        public bool TransferItemsLoading
        {
            get => _transferItemsLoading;
            private set => this.RaiseAndSetIfChanged(ref _transferItemsLoading, value);
        }

        public bool SyncItemsLoadSuspended
        {
            get => _syncItemsLoadSuspended;
            set => this.RaiseAndSetIfChanged(ref _syncItemsLoadSuspended, value);
        }

        /// <summary>
        /// Items are disposed before being removed, and the map is cleared in the same lock so the
        /// two never disagree.
        /// </summary>
        private void ClearTransferItems()
        {
            lock (_itemsLock)
            {
                foreach (var item in TransferItems)
                {
                    item.Dispose();
                }
                TransferItems.Clear();
                _transferItemsMapById.Clear();
            }
        }
        
        /// <summary>
        /// Replaces the item for one record. Non-sync records are ignored. Any existing item for
        /// the id is removed and disposed first, so a record that no longer matches the filter
        /// simply disappears. For example, when record 7 goes from Processing to Completing, its
        /// old item is removed and the new one is inserted by InsertCompleting.
        /// </summary>
        private void ApplyUpdate(ITransferRecord record)
        {

            if(!(record is ISyncRecord syncRecord))
            {
                return;
            }

            if (TransferItems == null)
            {
                throw new InvalidOperationException("Cannot update while loading.");
            }

            TransferItem oldItem;

            // Removal and insertion take the lock separately, so another writer can run between
            // them.
            lock (_itemsLock)
            {
                if(_transferItemsMapById.TryGetValue(record.Id, out oldItem))
                {
                    _transferItemsMapById.Remove(record.Id);
                    TransferItems.Remove(oldItem);
                    oldItem.Dispose();
                }
            }

            if (!StatusUiToTransferDatabaseMappings.Includes(SelectedFilter, record.Status))
            {
                return;
            }
            // Under Syncing only upload, download and folder transfers are shown, the same
            // transfer types a full reload asks for.
            if (SelectedFilter == TransferItemFilter.Syncing && syncRecord.TransferType != SyncTransferType.Upload && syncRecord.TransferType != SyncTransferType.Download && syncRecord.TransferType != SyncTransferType.Folder)
            {
                return;
            }
            var newItem = GetTransferItem(record);

            // Under Syncing, statuses other than Processing, Completing and Waiting are not
            // reinserted, so such a record leaves the list.
            if(SelectedFilter == TransferItemFilter.Syncing)
            {
                if (newItem.Status == TransferStatus.Processing)
                {
                    InsertProcessing(record.Id, newItem);
                }
                else if (newItem.Status == TransferStatus.Completing)
                {
                    InsertCompleting(record.Id, newItem);
                }
                else if (newItem.Status == TransferStatus.Waiting)
                {
                    InsertOther(record.Id, newItem);
                }
            }
            else if(SelectedFilter == TransferItemFilter.Failed)
            {
                // Failed items are appended at the end, whatever their place in a full reload's
                // path order.
                InsertOther(record.Id, newItem);
            }
        }

        /// <summary>
        /// Inserts after the last leading Processing item, so the Processing block stays at the top
        /// in arrival order.
        /// </summary>
        private void InsertProcessing(long recordId, TransferItem item)
        {
            lock (_itemsLock)
            {
                _transferItemsMapById[recordId] = item;
                TransferItems.Insert(GetIndexOfFirstNonProcessing(), item);
            }
        }

        private void InsertCompleting(long recordId, TransferItem item)
        {
            lock(_itemsLock)
            {
                _transferItemsMapById[recordId] = item;
                TransferItems.Insert(GetIndexOfFirstNonCompleting(), item);
            }
        }

        private void InsertOther(long recordId, TransferItem item)
        {
            lock (_itemsLock)
            {
                _transferItemsMapById[recordId] = item;
                TransferItems.Add(item);
            }
        }

        /// <summary>
        /// Returns 0 when the list is empty or its first item is not Processing. When every item is
        /// Processing it returns the count, which puts the new item at the end.
        /// </summary>
        private int GetIndexOfFirstNonProcessing()
        {
            if (TransferItems.Count > 0 && TransferItems[0].Status == TransferStatus.Processing)
            {
                // For statuses [Processing, Processing, Waiting], the loop returns 2.
                for (int i = 0; i < TransferItems.Count; i++)
                {
                    if (TransferItems[i].Status != TransferStatus.Processing)
                    {
                        return i;
                    }
                }
                return TransferItems.Count;
            }

            return 0;
        }

        /// <summary>
        /// Skips the leading Processing block and then any Completing block directly after it. For
        /// [Processing, Completing, Completing, Waiting], the first non-Processing index is 1; that
        /// item is Completing, so the loop returns 3. When no Completing item follows the
        /// Processing block, the end of that block is returned.
        /// </summary>
        private int GetIndexOfFirstNonCompleting()
        {

            var indexOfFirstNonProcessing = GetIndexOfFirstNonProcessing();

            if (TransferItems.Count > indexOfFirstNonProcessing && TransferItems[indexOfFirstNonProcessing].Status == TransferStatus.Completing)
            {
                for (int i = indexOfFirstNonProcessing; i < TransferItems.Count; i++)
                {
                    if (TransferItems[i].Status != TransferStatus.Completing)
                    {
                        return i;
                    }
                }
            }

            return indexOfFirstNonProcessing;
        }

        /// <summary>
        /// Returns without loading until cold boot is complete, or when another reload holds the
        /// semaphore.
        /// </summary>
        private void UpdateDatabase()
        {
            if (_coldBootStatus.ColdBootState != ColdBootState.Complete)
            {
                return;
            }

            if (!_updateLocked.Wait(TimeSpan.Zero))
            {
                return;
            }

            try
            {
                TransferItemsLoading = true;
                // Maps the UI filter to a transfer status filter and then to the sync status used
                // by the database.
                var syncStatus = StatusUiToTransferDatabaseMappings.ToTransferStatusFilter(SelectedFilter).ToSyncStatus();
                TargetType? targetType = null;
                SyncTransferType? syncTransferType = null;

                // Errored items are fetched with no target or transfer-type restriction; other
                // statuses are limited to files and folders moving by upload, download or folder
                // sync.
                if (syncStatus != SyncStatus.Errored)
                {
                    targetType = EnumExtensions.CombineFlags(new[] { TargetType.File, TargetType.Folder });
                    syncTransferType = EnumExtensions.CombineFlags(new[] { SyncTransferType.Upload, SyncTransferType.Download, SyncTransferType.Folder });
                }

                IReadOnlyCollection<FilesSyncRecord> getAllResult;
                // The query runs under the database's write connection lock, tagged with this
                // class and method name. This requires _db to be a BaseDatabase, otherwise the
                // cast throws InvalidCastException.
                using (((BaseDatabase)_db).GetWriteConnectionLock($"{GetType().Name}.{nameof(UpdateDatabase)}"))
                {
                    // Results are capped at SyncItemsListSizeLimit and sorted by local path.
                    getAllResult = _db.GetAll(
                        filter: syncStatus,
                        targetType: targetType,
                        transferType: syncTransferType,
                        count: _appSettings.SyncItemsListSizeLimit,
                        orderBy: "local_path asc");
                }


                // False sorts before true, so Processing items come first, then everything that is
                // not Waiting, then Waiting. For example, Waiting, Completing, Processing becomes
                // Processing, Completing, Waiting. OrderBy is stable, so local path order holds
                // within each group.
                var items = getAllResult.Select(GetTransferItem).OrderBy(i => i.Status != TransferStatus.Processing).ThenBy(i => i.Status == TransferStatus.Waiting)
                    .ToList();

                // New items are built before clearing, so the list is empty only between the clear
                // and the refill. Status events are skipped while TransferItemsLoading is true.
                ClearTransferItems();

                lock (_itemsLock)
                {
                    foreach (var item in items)
                    {
                        _transferItemsMapById[item.Id] = item;
                    }

                    TransferItems.AddRange(items);
                }

                return;
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                TransferItemsLoading = false;
                _updateLocked.Release();
            }
        }

        /// <summary>
        /// Ignores progress events that are already subscribed and transfers under 1024 bytes.
        /// Otherwise it attaches the event to each Processing item with the same path and a
        /// positive size.
        /// </summary>
        private void UpdateProgressAndRemainingTime(FileTransferProgressEvent progressEvent)
        {
            if (TransferItems == null)
            {
                throw new InvalidOperationException("Can not update while loading.");
            }

            if (progressEvent.Subscribed)
            {
                return;
            }

            if (progressEvent.TotalBytes < 1024)
            {
                return;
            }

            foreach (var inProgress in GetProcessingTransferItems())
            {
                if (inProgress.FullPath == progressEvent.FilePath && inProgress.SizeBytes > 0 && inProgress.Status == TransferStatus.Processing)
                {
                    inProgress.SubscribeForProgress(progressEvent);
                }
            }
        }

        /// <summary>
        /// A lazy iterator that holds _itemsLock from the first item until enumeration ends,
        /// including while the caller subscribes items. It stops at the first non-Processing item,
        /// which relies on Processing items being kept at the front.
        /// </summary>
        private IEnumerable<TransferItem> GetProcessingTransferItems()
        {
            lock (_itemsLock)
            {
                foreach (var item in TransferItems)
                {
                    if (item != null)
                    {
                        // once a non-processing item is encountered in this ordered collection, we can stop
                        if (item.Status != TransferStatus.Processing)
                        {
                            yield break;
                        }
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Every record, whatever its status, is wrapped as a SyncItem.
        /// </summary>
        private static TransferItem GetTransferItem(ITransferRecord transferRecord)
        {
            return new SyncItem(transferRecord);
        }

        public static ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Sync;
    }
}
