/*
 * Keeps two sorted lists of active uploads, waiting and processing, with a count and a byte total
 * for each, for display in an activity window. The constructor starts a background load of all
 * active records from the database and then subscribes to upload status events, deleted-record
 * events and requery events, all observed on the task pool scheduler. Every change to the lists,
 * the id map or the totals happens under _itemsLock, which is also registered with the binding
 * layer so UI reads take the same lock. TryAddItem and TryRemoveItem keep the lists and _itemsMap
 * in step, and their callers adjust the totals from the size they report. IsBackingUp is
 * recomputed after each change, and Dispose clears the items and ends the subscriptions.
 */
using System;
using System.Windows.Input;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Serilog;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityViewModel : ReactiveLiteObject
    {
        #region Fields

        /// <summary>
        /// Orders items by the Status value first, then by SortDate in UTC ticks, oldest first. For
        /// example, two items of equal status dated 10:05 and 10:00 UTC sort with the 10:00 item
        /// ahead; an item of lower status comes before both, whatever its date.
        /// </summary>
        private static readonly ExpressionComparer<TransferItem> ItemsComparer =
            new ExpressionComparer<TransferItem>((x, y) =>
            {
                var statusCompareResult = x.Status.CompareTo(y.Status);

                if(statusCompareResult != 0)
                {
                    return statusCompareResult;
                }

                return x.SortDate.UtcTicks.CompareTo(y.SortDate.UtcTicks);
            });

        /// <summary>
        /// Read only by LoadItems, which queries it for the active upload records.
        /// </summary>
        private readonly IManualUploadDatabase _db;
        /// <summary>
        /// Guards both collections, _itemsMap and the counters. It is also passed to
        /// EnableCollectionSynchronization, so binding reads from the UI thread wait while task
        /// pool handlers change the collections.
        /// </summary>
        private readonly object _itemsLock;
        /// <summary>
        /// Maps an upload id to the item instance currently held in WaitingItems or
        /// ProcessingItems. TryRemoveItem finds items through this map, so an item in a list but
        /// missing here cannot be removed by id.
        /// </summary>
        private readonly IDictionary<long, TransferItem> _itemsMap;
        private bool _isBackingUp;
        private bool _isLoading;
        private long _waitingItemsRemainingSizeInBytes;
        private long _processingItemsRemainingSizeInBytes;
        private int _waitingItemsRemainingCount;
        private int _processingItemsRemainingCount;
        private ActivityDisplayMode _activityDisplayMode;
        /// <summary>
        /// Holds the three event subscriptions made in WireEvents; disposing it in Dispose ends
        /// them.
        /// </summary>
        private CompositeDisposable _scope;

        #endregion

        #region Constructor

        public ActivityViewModel([NotNull] IManualUploadDatabase db, [NotNull] IBindingOperations bindingOperations,
            [NotNull] IObservable<ITransferEvent> transferEvents,
            [NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents, [NotNull] ISchedulers schedulers)
        {
            if(db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (bindingOperations == null)
            {
                throw new ArgumentNullException(nameof(bindingOperations));
            }

            if(transferEvents == null)
            {
                throw new ArgumentNullException(nameof(transferEvents));
            }

            if(cloudDriveEvents == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveEvents));
            }

            if(schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers));
            }

            _db = db;
            _itemsLock = new object();
            // The command parameter must be an ActivityDisplayMode value, because the cast throws
            // for anything else. The business metric records the mode's name. CanExecute is always
            // true.
            ChangeActivityDisplayModeCommand =
                new DelegateCommand(newMode =>
                {
                    ActivityDisplayMode = (ActivityDisplayMode)newMode;
                    App.AddBusinessMetric(BusinessMetrics.ActivityDisplayMode, 1, newMode.ToString());
                }, _ => true);

            ActivityDisplayMode = ActivityDisplayMode.Processing;

            WaitingItems = new SortedObservableCollection<TransferItem>(ItemsComparer);
            ProcessingItems = new SortedObservableCollection<TransferItem>(ItemsComparer);
            WaitingItemsRemainingCount = 0;
            WaitingItemsRemainingSizeInBytes = 0;
            ProcessingItemsRemainingCount = 0;
            ProcessingItemsRemainingSizeInBytes = 0;
            // Collection synchronization is enabled on the main thread; after that, the background
            // handlers may change both collections as long as they hold _itemsLock.
            InvokeOnMainThread(() =>
            {
                bindingOperations.EnableCollectionSynchronization(ProcessingItems, _itemsLock);
                bindingOperations.EnableCollectionSynchronization(WaitingItems, _itemsLock);
            });
            // The load starts before WireEvents, so events can arrive while it is still running.
            // LoadItems copes with this by skipping ids already in the map and by adding to the
            // totals instead of setting them.
            _itemsMap = new Dictionary<long, TransferItem>();
            LoadItemsAsync().InBackground();
            
            WireEvents(transferEvents, cloudDriveEvents, schedulers);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True while either list holds at least one item. It is recomputed after every load,
        /// update and deletion.
        /// </summary>
        public bool IsBackingUp
        {
            get => _isBackingUp;
            private set => this.RaiseAndSetIfChanged(ref _isBackingUp, value);
        }

        [ExcludeFromCodeCoverage]
        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        /// <summary>
        /// Changed one step at a time as items are added and removed, zeroed by ClearItems, and
        /// reset to WaitingItems.Count at the end of LoadItems.
        /// </summary>
        public int WaitingItemsRemainingCount
        {
            get => _waitingItemsRemainingCount;
            private set => this.RaiseAndSetIfChanged(ref _waitingItemsRemainingCount, value);
        }

        public int ProcessingItemsRemainingCount
        {
            get => _processingItemsRemainingCount;
            private set => this.RaiseAndSetIfChanged(ref _processingItemsRemainingCount, value);
        }

        /// <summary>
        /// Sum of SizeBytes of the waiting items, adjusted by the size that TryAddItem and
        /// TryRemoveItem report.
        /// </summary>
        public long WaitingItemsRemainingSizeInBytes
        {
            get => _waitingItemsRemainingSizeInBytes;
            private set => this.RaiseAndSetIfChanged(ref _waitingItemsRemainingSizeInBytes, value);
        }

        public long ProcessingItemsRemainingSizeInBytes
        {
            get => _processingItemsRemainingSizeInBytes;
            private set => this.RaiseAndSetIfChanged(ref _processingItemsRemainingSizeInBytes, value);
        }

        public ActivityDisplayMode ActivityDisplayMode
        {
            get => _activityDisplayMode;
            private set => this.RaiseAndSetIfChanged(ref _activityDisplayMode, value);
        }

        public SortedObservableCollection<TransferItem> WaitingItems { get; }
        public SortedObservableCollection<TransferItem> ProcessingItems { get; }

        #endregion

        public ICommand ChangeActivityDisplayModeCommand { get; }

        #region Private Methods

        /// <summary>
        /// Each handler is registered with _scope so that Dispose ends it. Handlers run on the task
        /// pool scheduler, off the UI thread, which is why every one of them takes _itemsLock.
        /// </summary>
        private void WireEvents([NotNull] IObservable<ITransferEvent> transferEvents, 
            [NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents, [NotNull] ISchedulers schedulers)
        {
            _scope = new CompositeDisposable();

            transferEvents
                .OfType<UploadStatusEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(ApplyUpdate)
                .WithScope(_scope);

            cloudDriveEvents
                .OfType<DeletedUploadRecordsEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    lock (_itemsLock)
                    {
                        // An id is tried against both lists. Once TryRemoveItem succeeds, the id
                        // also leaves _itemsMap, so the second call for the same id finds nothing
                        // and returns false. Ids found in neither list are skipped.
                        foreach (var id in e.Ids)
                        {
                            if (TryRemoveItem(id, WaitingItems, out var sizeChanged))
                            {
                                --WaitingItemsRemainingCount;
                                WaitingItemsRemainingSizeInBytes -= sizeChanged;
                            }

                            if (TryRemoveItem(id, ProcessingItems, out sizeChanged))
                            {
                                --ProcessingItemsRemainingCount;
                                ProcessingItemsRemainingSizeInBytes -= sizeChanged;
                            }
                        }

                        IsBackingUp = WaitingItemsRemainingCount > 0 || ProcessingItemsRemainingCount > 0;
                    }
                })
                .WithScope(_scope);

            // A requery event reloads everything from the database. LoadItemsAsync returns at once
            // if a load is already running.
            cloudDriveEvents
                .OfType<TransferDatabaseRequerySuggestedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => LoadItemsAsync().InBackground())
                .WithScope(_scope);
        }

        /// <summary>
        /// Moves the record's upload into the list that matches its status and keeps the counts and
        /// byte totals in step. For example, if item 7 sits in WaitingItems as Waiting and a
        /// Retrying event arrives, the Processing removal finds nothing, the status differs so the
        /// old item leaves WaitingItems (count minus 1, size minus its bytes), and the new Retrying
        /// item is added (count plus 1).
        /// </summary>
        private void ApplyUpdate([NotNull] ITransferRecord e)
        {
            var newItem = new UploadItem(e);

            switch (e.Status)
            {
                case TransferStatus.Waiting:
                case TransferStatus.Retrying:
                    lock (_itemsLock)
                    {
                        if (TryRemoveItem(newItem.Id, ProcessingItems, out var sizeChanged))
                        {
                            --ProcessingItemsRemainingCount;
                            ProcessingItemsRemainingSizeInBytes -= sizeChanged;
                        }

                        // The existing waiting item is replaced only when its status changed. If
                        // an event repeats the same status, it stays in place and TryAddItem below
                        // returns false.
                        if (_itemsMap.TryGetValue(newItem.Id, out var existing) && existing.Status != newItem.Status &&
                            TryRemoveItem(newItem.Id, WaitingItems, out sizeChanged))
                        {
                            --WaitingItemsRemainingCount;
                            WaitingItemsRemainingSizeInBytes -= sizeChanged;
                        }

                        if (TryAddItem(newItem, WaitingItems, out sizeChanged))
                        {
                            ++WaitingItemsRemainingCount;
                            WaitingItemsRemainingSizeInBytes += sizeChanged;
                        }
                    }
                    break;

                case TransferStatus.Processing:
                case TransferStatus.Completing:
                    lock (_itemsLock)
                    {
                        if (TryRemoveItem(newItem.Id, WaitingItems, out var sizeChanged))
                        {
                            --WaitingItemsRemainingCount;
                            WaitingItemsRemainingSizeInBytes -= sizeChanged;
                        }

                        // Same rule as the waiting branch: an item already processing is replaced
                        // only when its status moves between Processing and Completing.
                        if (_itemsMap.TryGetValue(newItem.Id, out var existing) && existing.Status != newItem.Status &&
                            TryRemoveItem(newItem.Id, ProcessingItems, out sizeChanged))
                        {
                            --ProcessingItemsRemainingCount;
                            ProcessingItemsRemainingSizeInBytes -= sizeChanged;
                        }

                        if (TryAddItem(newItem, ProcessingItems, out sizeChanged))
                        {
                            ++ProcessingItemsRemainingCount;
                            ProcessingItemsRemainingSizeInBytes += sizeChanged;
                        }
                    }
                    break;

                // Final statuses take the item out of whichever list holds it. No new item is
                // added.
                case TransferStatus.Completed:
                case TransferStatus.Canceled:
                case TransferStatus.Errored:
                case TransferStatus.Ignored:
                case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                    lock (_itemsLock)
                    {
                        if (TryRemoveItem(newItem.Id, WaitingItems, out var sizeChanged))
                        {
                            --WaitingItemsRemainingCount;
                            WaitingItemsRemainingSizeInBytes -= sizeChanged;
                        }

                        if (TryRemoveItem(newItem.Id, ProcessingItems, out sizeChanged))
                        {
                            --ProcessingItemsRemainingCount;
                            ProcessingItemsRemainingSizeInBytes -= sizeChanged;
                        }
                    }
                    break;

                // Any status not listed above throws on the task pool thread running this handler.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown status {e.Status}");
            }

            IsBackingUp = WaitingItemsRemainingCount > 0 || ProcessingItemsRemainingCount > 0;
        }

        /// <summary>
        /// Returns false, with a size of 0, when the map already holds this id with the same
        /// status. Otherwise it adds the item, records it in the map (replacing any older entry)
        /// and reports its SizeBytes so the caller can add to the totals. It does not touch the
        /// counters itself, and the caller must hold _itemsLock.
        /// </summary>
        private bool TryAddItem(TransferItem item, SortedObservableCollection<TransferItem> toCollection,
            out long sizeChanged)
        {
            sizeChanged = 0;

            if (_itemsMap.ContainsKey(item.Id) && _itemsMap[item.Id].Status == item.Status)
            {
                return false;
            }

            sizeChanged = item.SizeBytes;
            toCollection.Add(item);
            _itemsMap[item.Id] = item;

            return true;
        }
        
        /// <summary>
        /// Finds the item through _itemsMap and then looks for that same instance in the given
        /// collection. It returns false, with a size of 0, if the id is unknown or the item is in
        /// the other list. On success it removes the item from the collection and the map and
        /// disposes it. The caller must hold _itemsLock and subtract the reported size.
        /// </summary>
        private bool TryRemoveItem(long id, SortedObservableCollection<TransferItem> fromCollection,
            out long sizeChanged)
        {
            sizeChanged = 0;

            if (!_itemsMap.TryGetValue(id, out var item))
            {
                return false;
            }

            var index = fromCollection.IndexOf(item);

            if (index == -1)
            {
                return false;
            }

            sizeChanged = item.SizeBytes;
            fromCollection.RemoveAt(index);
            _itemsMap.Remove(item.Id);
            item.Dispose();

            return true;
        }

        /// <summary>
        /// The _isLoading flag makes a second call return while a load is still running. The work
        /// runs on the thread pool, an ObjectDisposedException is swallowed, and IsLoading is reset
        /// in the finally block whatever happens.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private async Task LoadItemsAsync()
        {
            if (_isLoading)
            {
                return;
            }

            try
            {
                IsLoading = true;
                await Task.Run(() => { LoadItems(); }).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Clears everything, then reads the Waiting, Processing, Retrying and Completing records
        /// while holding the database write connection lock. That lock is obtained by casting _db
        /// to BaseDatabase, so the cast throws if _db is any other type.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void LoadItems()
        {
            ClearItems();
            IReadOnlyCollection<ITransferRecord> activeUploadRecords;
            using (((BaseDatabase)_db).GetWriteConnectionLock("ActivityViewModel is loading active upload records from the database"))
            {
                activeUploadRecords = _db.GetAll(default(DateTimeOffset), TransferStatus.Waiting | TransferStatus.Processing |
                    TransferStatus.Retrying | TransferStatus.Completing);
            }

            long waitingSize = 0;
            long processingSize = 0;
            // Ids that are already mapped were added by events after ClearItems ran. Their freshly
            // built items are disposed, so each id keeps a single item.
            lock (_itemsLock)
            {
                if (activeUploadRecords.Any())
                {
                    var waitingRecords = new List<TransferItem>();
                    var processingRecords = new List<TransferItem>();
                    foreach (var uploadRecord in activeUploadRecords)
                    {
                        var uploadItem = new UploadItem(uploadRecord);
                        if (_itemsMap.ContainsKey(uploadItem.Id))
                        {
                            uploadItem.Dispose();
                            continue;
                        }
                        switch (uploadRecord.Status)
                        {
                            case TransferStatus.Waiting:
                            case TransferStatus.Retrying:
                                waitingSize += uploadItem.SizeBytes;
                                waitingRecords.Add(uploadItem);
                                break;
                            case TransferStatus.Processing:
                            case TransferStatus.Completing:
                                processingSize += uploadItem.SizeBytes;
                                processingRecords.Add(uploadItem);
                                break;
                        }

                        _itemsMap[uploadItem.Id] = uploadItem;
                    }

                    WaitingItems.AddRange(waitingRecords);
                    // Totals are added to rather than set, because items added by events since
                    // ClearItems are already counted. For example, waiting records of 100 and 250 bytes add 350.
                    WaitingItemsRemainingSizeInBytes += waitingSize;
                    ProcessingItems.AddRange(processingRecords);
                    ProcessingItemsRemainingSizeInBytes += processingSize;
                }        
                
                // The counts are taken from the collection sizes, so they include items added by
                // events during the load as well as the loaded records.
                WaitingItemsRemainingCount = WaitingItems.Count;
                ProcessingItemsRemainingCount = ProcessingItems.Count;
                IsBackingUp = WaitingItemsRemainingCount > 0 || ProcessingItemsRemainingCount > 0;
            }
        }

        /// <summary>
        /// Every item in both lists is disposed before the lists, the totals and the map are
        /// cleared.
        /// </summary>
        private void ClearItems()
        {
            lock (_itemsLock)
            {
                foreach (var item in WaitingItems)
                {
                    item.Dispose();
                }
                WaitingItems.Clear();
                WaitingItemsRemainingCount = 0;
                WaitingItemsRemainingSizeInBytes = 0;

                foreach (var item in ProcessingItems)
                {
                    item.Dispose();
                }
                ProcessingItems.Clear();
                ProcessingItemsRemainingCount = 0;
                ProcessingItemsRemainingSizeInBytes = 0;

                _itemsMap.Clear();
            }
        }

        /// <summary>
        /// On disposal the items are cleared and disposed, and the subscriptions end, so no later
        /// event can touch the cleared lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearItems();
                _scope?.Dispose();
            }
            _scope = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
