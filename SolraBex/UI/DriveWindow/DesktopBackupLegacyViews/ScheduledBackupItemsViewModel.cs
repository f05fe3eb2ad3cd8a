/*
 * Keeps an AutoSaveNodeManager's tree and flat list filled with one schedule's backup records, and
 * exposes them to a view. LoadSchedule reads the records on the task pool, rebuilds the manager
 * and refreshes the display. Backup events for the current schedule are handled on the task pool:
 * a commit puts records, any other change removes them, and a requery suggestion reloads. Progress
 * events go to processing file nodes with the same path. DisplayMode chooses between the manager's
 * own list, with SelectedNode null, and a copy of one folder's children. Dispose ends the
 * subscriptions, cancels a running load and clears the manager.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    /// <summary>
    /// The backed-up items of one scheduled backup, as a sorted list or as a folder tree to drill
    /// into. Backup record changes of that schedule update the items while loading is not
    /// suspended; a change while suspended reloads the schedule when loading resumes.
    /// </summary>
    public class ScheduledBackupItemsViewModel : ReactiveLiteObject
    {
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly IManualUploadDatabase _uploadDatabase;
        private readonly ISchedulers _schedulers;
        private readonly IEventService _eventService;
        private readonly AutoSaveNodeManager _manager;
        /// <summary>
        /// Holds both event subscriptions, so disposing it stops all event handling.
        /// </summary>
        private readonly CompositeDisposable _scope = new CompositeDisposable();
        /// <summary>
        /// A new source is made for each LoadSchedule, and the previous one is cancelled.
        /// </summary>
        private CancellationTokenSource _loadCancellation;
        private ScheduledBackupItem _schedule;
        private bool _isLoading;
        private bool _loadSuspended;
        /// <summary>
        /// Set when a schedule event arrives while loading is suspended; each LoadSchedule clears
        /// it.
        /// </summary>
        private bool _reloadWhenResumed;
        private BackupItemsDisplayMode _displayMode = BackupItemsDisplayMode.List;
        private TransferItemFilter _displayFilter;
        private AutoSaveFolderNode _selectedNode;
        private RangeObservableCollection<AutoSaveNode> _displayNodes;

        public ScheduledBackupItemsViewModel(IAutoSaveDatabase autoSaveDatabase, IManualUploadDatabase uploadDatabase,
            IObservable<IBackupEvent> backupEvents, IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers,
            IBindingOperations bindingOperations, IEventService eventService)
        {
            _autoSaveDatabase = autoSaveDatabase ?? throw new ArgumentNullException(nameof(autoSaveDatabase));
            _uploadDatabase = uploadDatabase ?? throw new ArgumentNullException(nameof(uploadDatabase));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _manager = new AutoSaveNodeManager(bindingOperations ?? throw new ArgumentNullException(nameof(bindingOperations)));

            NavigationCommand = new DelegateCommand(o => Navigate(o as AutoSaveFolderNode));
            // The parameter must be a BackupItemsDisplayMode, because the cast throws on anything
            // else.
            ChangeDisplayModeCommand = new DelegateCommand(o => ChangeDisplayMode((BackupItemsDisplayMode)o));
            // The parameter must be a boxed long upload id.
            AddSkippedRecordToQueueCommand = new DelegateCommand(o => AddSkippedRecordToQueue((long)o));
            // The intent carries the loaded schedule's id, or null before any schedule has been
            // loaded.
            ShowBackupErrorWindowCommand = new DelegateCommand(_ => _eventService.Publish(new ShowBackupErrorWindowIntent(_schedule?.ScheduleId)));

            // The filter reads _schedule when each event arrives. Events before the first
            // LoadSchedule are dropped, and loading a new schedule moves the filter to that
            // schedule.
            backupEvents.Where(e => _schedule != null && e.ScheduleId == _schedule.ScheduleId)
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(OnBackupEvent)
                .WithScope(_scope);

            // Progress is handled on the thread that publishes it, and only while loading is not
            // suspended.
            performanceEvents.OfType<FileTransferProgressEvent>()
                .Where(_ => !LoadSuspended)
                .Subscribe(OnProgress)
                .WithScope(_scope);
        }

        public ICommand NavigationCommand { get; }

        public ICommand ChangeDisplayModeCommand { get; }

        public ICommand AddSkippedRecordToQueueCommand { get; }

        public ICommand ShowBackupErrorWindowCommand { get; }

        public bool IsLoading
        {
            get => _isLoading;
            private set => RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public BackupItemsDisplayMode DisplayMode
        {
            get => _displayMode;
            private set => RaiseAndSetIfChanged(ref _displayMode, value);
        }

        /// <summary>
        /// The folder shown in drill-down mode; null in list mode.
        /// </summary>
        public AutoSaveFolderNode SelectedNode
        {
            get => _selectedNode;
            private set => RaiseAndSetIfChanged(ref _selectedNode, value);
        }

        public RangeObservableCollection<AutoSaveNode> DisplayNodes
        {
            get => _displayNodes;
            private set => RaiseAndSetIfChanged(ref _displayNodes, value);
        }

        public TransferItemFilter DisplayFilter
        {
            get => _displayFilter;
            set => RaiseAndSetIfChanged(ref _displayFilter, value);
        }

        public bool LoadSuspended
        {
            get => _loadSuspended;
            set
            {
                // Setting false after an event arrived during suspension reloads the last
                // schedule. Setting true starts no work.
                RaiseAndSetIfChanged(ref _loadSuspended, value);
                if (!value && _reloadWhenResumed && _schedule != null)
                {
                    LoadSchedule(_schedule);
                }
            }
        }

        /// <summary>
        /// Failed files of the schedule.
        /// </summary>
        public int ErrorCount =>
            _manager.GetCount(_manager.AutoSaveNodeList, n => n.TargetType == TargetType.File && n.UserStatus == UserStatus.Failed);

        /// <summary>
        /// A count of 0 or 1 gives the singular message; 2 or more gives the plural one.
        /// </summary>
        public string ErrorBannerMessage => ErrorCount <= 1
            ? Strings.clouddrive_desktop_errorbannerview_uploaderror
            : Strings.clouddrive_desktop_errorbannerview_uploaderrorplural;

        /// <summary>
        /// Reads the schedule's backup records on the task pool and rebuilds the items from them.
        /// </summary>
        public void LoadSchedule(ScheduledBackupItem schedule)
        {
            _schedule = schedule ?? throw new ArgumentNullException(nameof(schedule));
            _reloadWhenResumed = false;
            // The older load's Rebuild gets a cancelled token.
            _loadCancellation?.Cancel();
            var cts = _loadCancellation = new CancellationTokenSource();
            IsLoading = true;
            Task.Run(() =>
            {
                try
                {
                    // A null result is treated as no records, which leaves an empty tree.
                    var records = _autoSaveDatabase.GetRecordsForScheduleId(schedule.ScheduleId) ?? Enumerable.Empty<AutoSaveRecord>();
                    _manager.Rebuild(records.Select(r => new AutoSaveItem(r)), cts.Token);
                    // DisplayMode is read when the load finishes, so a mode change made during the
                    // load is kept. Drill-down mode starts again at the root.
                    RefreshDisplayNodes(DisplayMode == BackupItemsDisplayMode.DrillDown ? _manager.AutoSaveItemRootNode : null);
                    RaiseCounts();
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // Only a load whose source was not cancelled clears IsLoading. A load replaced
                    // by a newer one leaves the flag set for the newer load to clear.
                    if (!cts.IsCancellationRequested)
                    {
                        IsLoading = false;
                    }
                }
            });
        }

        public void ExecuteInLock(Action action) => _manager.ExecuteInLock(action);

        private void OnBackupEvent(IBackupEvent backupEvent)
        {
            // While suspended, the event is not applied; it is only remembered, so resuming
            // reloads the whole schedule.
            if (LoadSuspended)
            {
                _reloadWhenResumed = true;
                return;
            }

            // Events that arrive while a load runs are dropped, not queued or remembered.
            if (IsLoading)
            {
                return;
            }

            // A requery suggestion reloads the whole schedule from the database.
            if (backupEvent is BackupRequerySuggested)
            {
                LoadSchedule(_schedule);
                return;
            }

            if (backupEvent is BackupRecordsChanged changed)
            {
                // Commit records are put into the tree as new items or updates. Any other change
                // type removes the records.
                if (changed.ChangeType == RecordChangeType.Commit)
                {
                    _manager.PutItems(changed.Records.Select(r => new AutoSaveItem(r)).ToList());
                }
                else
                {
                    _manager.RemoveRecords(changed.Records);
                }

                // The drill-down list is a copy, so it is copied again after each change. List
                // mode shows the manager's own collection, so it is not refreshed here.
                if (DisplayMode == BackupItemsDisplayMode.DrillDown)
                {
                    // With no folder selected, the refresh falls back to the root.
                    RefreshDisplayNodes(SelectedNode ?? _manager.AutoSaveItemRootNode);
                }

                RaiseCounts();
            }
        }

        private void OnProgress(FileTransferProgressEvent progress)
        {
            // Every processing file node whose full path equals the event's path is given the
            // progress event, not just the first match.
            foreach (var node in _manager.GetProcessingFileNodes())
            {
                if (node.FullPath == progress.FilePath)
                {
                    ((IDisplayItem)node).SubscribeForProgress(progress);
                }
            }
        }

        private void Navigate(AutoSaveFolderNode folder)
        {
            // Ignored in list mode, and ignored when the parameter is not a folder, since the
            // command's as-cast turns it into null.
            if (folder == null || DisplayMode != BackupItemsDisplayMode.DrillDown)
            {
                return;
            }

            RefreshDisplayNodes(folder);
        }

        private void ChangeDisplayMode(BackupItemsDisplayMode mode)
        {
            DisplayMode = mode;
            // Switching to drill-down mode always starts at the root. List mode passes null, which
            // shows the flat list and clears SelectedNode.
            RefreshDisplayNodes(mode == BackupItemsDisplayMode.DrillDown ? _manager.AutoSaveItemRootNode : null);
        }

        /// <summary>
        /// List mode shows every item; drill-down mode shows the folder's children, folders first.
        /// </summary>
        private void RefreshDisplayNodes(AutoSaveFolderNode folder)
        {
            RangeObservableCollection<AutoSaveNode> nodes = null;
            // The collection is chosen, and the children copied, while the manager's lock is held.
            _manager.ExecuteInLock(() =>
            {
                if (folder == null)
                {
                    nodes = _manager.AutoSaveNodeList;
                }
                else
                {
                    nodes = new RangeObservableCollection<AutoSaveNode>();
                    // Children is already kept in DefaultComparer order, so this takes a snapshot
                    // in that order. Later tree changes reach the snapshot only through another
                    // refresh.
                    nodes.AddRange(folder.Children.OrderBy(n => n, AutoSaveNode.DefaultComparer).ToList());
                }
            });

            // Synchronize runs after the lock is released, on the collection about to be shown.
            _manager.Synchronize(nodes);
            SelectedNode = folder;
            // The field is set directly and the change is raised every time. Bindings therefore
            // refresh even when list mode hands back the same collection instance.
            _displayNodes = nodes;
            RaisePropertyChanged(nameof(DisplayNodes));
        }

        private void RaiseCounts()
        {
            RaisePropertyChanged(nameof(ErrorCount));
            RaisePropertyChanged(nameof(ErrorBannerMessage));
        }

        private void AddSkippedRecordToQueue(long uploadId)
        {
            // An unknown id does nothing and records no metric.
            var record = _uploadDatabase.GetUploadRecordById(uploadId);
            if (record == null)
            {
                return;
            }

            App.AddBusinessMetric(BusinessMetrics.ReAddSkippedRecordsToQueue, 1, level: LogEventLevel.Information);
            // The skipped record is reset to waiting, stamped with the current local time.
            _uploadDatabase.ResetSkippedUploadRecordToWaiting(record, DateTimeOffset.Now);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions end before the load is cancelled and the manager is cleared.
                _scope.Dispose();
                _loadCancellation?.Cancel();
                _manager.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
