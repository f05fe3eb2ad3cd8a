/*
 * Keeps a backup sidebar list in step with the global backup transfer state. A background load
 * fills a sorted list of scheduled backup items and a single one-time ("ManualUpload") item. A
 * subscription to backup state changes then adds, updates or removes those entries. Additions and
 * removals from loading and change handling run under one lock, which is also registered with the
 * binding engine so the UI can read the list while other threads change it. Selecting an item
 * marks it selected and tells the matching detail view model to load its contents.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class BackupItemsViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Shared by Load, OnBackupStateChanged and the binding engine's collection
        /// synchronization, so background changes to ScheduledBackupItems don't collide with UI
        /// reads.
        /// </summary>
        readonly object _itemsLock = new object();
        readonly ISchedulesManager _schedulesManager;
        readonly IDisposable _stateChangeSubscriptions;
        readonly IAppStatus _appStatus;
        IBackupItem _selectedItem;
        OneTimeBackupItem _oneTimeBackupItem;

        public BackupItemsViewModel(ISchedulesManager schedulesManager, IGlobalBackupTransferState globalBackupTransferState, ScheduledBackupItemsViewModel scheduledBackupItemsViewModel, OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel, IBindingOperations bindingOperations, IAppStatus appStatus)
        {
            Guard.ArgumentNotNull(schedulesManager, nameof(schedulesManager));
            Guard.ArgumentNotNull(globalBackupTransferState, nameof(globalBackupTransferState));
            Guard.ArgumentNotNull(scheduledBackupItemsViewModel, nameof(scheduledBackupItemsViewModel));
            Guard.ArgumentNotNull(oneTimeBackupItemsViewModel, nameof(oneTimeBackupItemsViewModel));
            Guard.ArgumentNotNull(bindingOperations, nameof(bindingOperations));
            Guard.ArgumentNotNull(appStatus, nameof(appStatus));

            _schedulesManager = schedulesManager;
            GlobalBackupTransferState = globalBackupTransferState;
            ScheduledBackupItemsViewModel = scheduledBackupItemsViewModel;
            OneTimeBackupItemsViewModel = oneTimeBackupItemsViewModel;
            _appStatus = appStatus;
            // Items are kept ordered by their schedule's CreatedDate, ascending. For example, a
            // schedule created on the 1st sorts before one created on the 5th.
            ScheduledBackupItems = new SortedObservableCollection<ScheduledBackupItem>((x, y) =>
            {
                // Override the default sort order, so the "Default Backup" schedule will always be shown first.
                if (x.ScheduleRecord == null)
                {
                    // An item with no ScheduleRecord sorts ahead of anything it is compared
                    // against.
                    return -1;
                }

                if (y.ScheduleRecord == null)
                {
                    return 1;
                }

                return x.ScheduleRecord.CreatedDate.CompareTo(y.ScheduleRecord.CreatedDate);
            });
            // The command parameter comes from the view; anything that is not an IBackupItem is
            // ignored rather than thrown on.
            SelectBackupCommand = new DelegateCommand(o =>
            {
                if (o is IBackupItem backupItem)
                {
                    Select(backupItem);
                }
            });

            // Registration runs on the main thread and must happen before Load starts adding items
            // from the thread pool.
            this.InvokeOnMainThread(() => { bindingOperations.EnableCollectionSynchronization(ScheduledBackupItems, _itemsLock); });
            // Subscribed before Load runs, so a schedule created during loading arrives as a
            // change event rather than being missed.
            _stateChangeSubscriptions = GlobalBackupTransferState.OnBackupStateChanged.Subscribe(OnBackupStateChanged);
            // Load runs on the thread pool, so the list starts empty and fills in after
            // construction returns.
            Task.Run(Load).ObserveFaults();
        }

        public IGlobalBackupTransferState GlobalBackupTransferState { get; }

        [CanBeNull]
        public OneTimeBackupItem OneTimeBackupItem
        {
            get { return _oneTimeBackupItem; }
            private set { this.RaiseAndSetIfChanged(ref _oneTimeBackupItem, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<ScheduledBackupItem> ScheduledBackupItems { get; }

        [CanBeNull]
        public IBackupItem SelectedItem
        {
            get { return _selectedItem; }
            // This only marks the new item as selected. Turning off the previous item's Selected
            // flag is left to ClearSelection, which Select calls first.
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedItem, value);
                if (value != null)
                {
                    _selectedItem.Selected = true;
                }
            }
        }

        public ICommand SelectBackupCommand { get; }

        public OneTimeBackupItemsViewModel OneTimeBackupItemsViewModel { get; }

        public ScheduledBackupItemsViewModel ScheduledBackupItemsViewModel { get; }

        /// <summary>
        /// The work is fully synchronous inside the thread-pool task, so it returns an already
        /// completed task.
        /// </summary>
        Task Load()
        {
            try
            {
                lock (_itemsLock)
                {
                    ScheduledBackupItems.Clear();
                    // Only schedules that have both a transfer state and a record from the
                    // schedules manager appear; a state whose record lookup returns null is
                    // skipped.
                    foreach (var scheduledBackupState in GlobalBackupTransferState.ScheduledBackupTransferStates)
                    {
                        var scheduleRecord = _schedulesManager.GetScheduleRecordById(scheduledBackupState.Key);
                        if (scheduleRecord != null)
                        {
                            ScheduledBackupItems.Add(new ScheduledBackupItem(scheduleRecord, scheduledBackupState.Value, _appStatus));
                        }
                    }
                }

                if (GlobalBackupTransferState.OneTimeBackupTransferState != null)
                {
                    // Any earlier one-time item is disposed before being replaced, so its status
                    // view model and transfer state are released.
                    OneTimeBackupItem?.Dispose();
                    OneTimeBackupItem = new OneTimeBackupItem(GlobalBackupTransferState.OneTimeBackupTransferState, _appStatus);
                }
            }
            catch (ObjectDisposedException)
            {
                // The window was closed while the load was occurring.
                // There's no need to load the data
            }
            finally
            {
                // Runs in finally, so the schedule-count metric is reported even when the load
                // stopped on ObjectDisposedException; in that case the count may be partial.
                App.AddBusinessMetric(BusinessMetrics.NumOfSchedules, ScheduledBackupItems.Count);
            }

            return Task.CompletedTask;
        }

        void OnBackupStateChanged(BackupStateChange change)
        {
            switch (change.ChangeType)
            {
                case ScheduleChangeType.Create:
                    // The "ManualUpload" id is the fixed ScheduleId of the one-time item, as
                    // returned by OneTimeBackupItem.ScheduleId.
                    if (change.ScheduleId == "ManualUpload")
                    {
                        if (GlobalBackupTransferState.OneTimeBackupTransferState != null)
                        {
                            OneTimeBackupItem?.Dispose();
                            OneTimeBackupItem = new OneTimeBackupItem(GlobalBackupTransferState.OneTimeBackupTransferState, _appStatus);
                        }
                    }
                    else if (GlobalBackupTransferState.ScheduledBackupTransferStates.TryGetValue(change.ScheduleId, out var transferState))
                    {
                        var scheduleRecord = _schedulesManager.GetScheduleRecordById(change.ScheduleId);
                        if (scheduleRecord == null)
                        {
                            // If this is a new schedule, the ScheduleRecord won't exist
                            return;
                        }

                        lock (_itemsLock)
                        {
                            // The sorted collection places the new item by creation date, not at
                            // the end.
                            ScheduledBackupItems.Add(new ScheduledBackupItem(scheduleRecord, transferState, _appStatus));
                        }
                    }

                    break;

                case ScheduleChangeType.Modify:
                    // A Modify for an unknown id is ignored. The list lookup is done outside
                    // _itemsLock.
                    var schedule = _schedulesManager.GetScheduleRecordById(change.ScheduleId);
                    if (schedule == null)
                    {
                        break;
                    }

                    // The item is updated in place through FromScheduleRecord, so its position and
                    // selection are kept.
                    var existing = ScheduledBackupItems.FirstOrDefault(x => x.ScheduleId == schedule.ScheduleId);
                    existing?.FromScheduleRecord(schedule);
                    break;

                case ScheduleChangeType.Delete:
                    // Clears the selection when it points at the item being removed, so
                    // SelectedItem never refers to a disposed item.
                    void DeselectWhenRemoved(IBackupItem backupItemRemoved)
                    {
                        if (backupItemRemoved != null && SelectedItem?.ScheduleId == backupItemRemoved.ScheduleId)
                        {
                            ClearSelection();
                        }
                    }

                    if (change.ScheduleId == "ManualUpload")
                    {
                        DeselectWhenRemoved(OneTimeBackupItem);
                        OneTimeBackupItem?.Dispose();
                        OneTimeBackupItem = null;
                    }
                    else
                    {
                        lock (_itemsLock)
                        {
                            var item = ScheduledBackupItems.FirstOrDefault(x => x.ScheduleId == change.ScheduleId);
                            if (item != null)
                            {
                                DeselectWhenRemoved(item);
                                // The item is removed from the list before it is disposed, so
                                // bound views stop using it first.
                                ScheduledBackupItems.Remove(item);

                                item.Dispose();
                            }
                        }
                    }

                    break;

                default:
                    // Any ChangeType other than Create, Modify or Delete throws on the
                    // subscription's callback.
                    throw new ArgumentOutOfRangeException($"Unhandled Schedule Change Type - {change.ChangeType}");
            }
        }

        public void Select(IBackupItem item)
        {
            Guard.ArgumentNotNull(item, nameof(item));

            // Reselecting the current item returns early and does not reload the detail view.
            if (SelectedItem == item)
            {
                return;
            }

            ClearSelection();
            SelectedItem = item;

            // The detail load depends on the kind of item: the "ManualUpload" id loads the
            // one-time backup list, while a ScheduledBackupItem loads that schedule.
            if (SelectedItem?.ScheduleId == "ManualUpload")
            {
                OneTimeBackupItemsViewModel.LoadOneTimeBackups();
            }
            else if (SelectedItem is ScheduledBackupItem scheduledBackupItem)
            {
                ScheduledBackupItemsViewModel.LoadSchedule(scheduledBackupItem);
            }
        }

        public void ClearSelection()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // The flag is cleared before the reference is dropped, because the SelectedItem setter
            // never sets Selected to false.
            SelectedItem.Selected = false;
            SelectedItem = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is disposed first, so no further change events modify the list
                // during teardown.
                _stateChangeSubscriptions?.Dispose();
                ScheduledBackupItems?.Clear();
                ScheduledBackupItemsViewModel?.Dispose();
                OneTimeBackupItemsViewModel?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
