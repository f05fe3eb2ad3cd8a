/*
 * Backs the drive window's restore tab, which starts folder and album downloads into a user-chosen
 * folder and shows live download progress. Initialize creates one CompositeDisposable scope;
 * WireStats then subscribes to the global download transfer stats and copies counts, bytes, icon
 * and message text into StatusMessageViewModel. RefreshState derives the tab state,
 * TransferInProgress, RetryErroredEnabled and Cancelling from those values. WireEvents adds a
 * one-second timer and event subscriptions for the cancel and retry flags and for reloading the
 * items list. Every subscription joins the scope, so Dispose stops them all together.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.RestoreTab;

[ExcludeFromCodeCoverage]
public class RestoreTabViewModel : TabScreenViewModel
{
    private readonly IManualDownloadService _downloadService;
    private readonly IManualDownloadDatabase _manualDownloadDatabase;
    private readonly IObservable<ICloudDriveEvent> _cloudDriveEvents;
    private readonly IObservable<ITransferEvent> _transferEvents;
    private readonly IDialogService _dialogService;
    private readonly ICustomerSettings _customerSettings;
    private readonly IAppSyncFolder _syncFolder;
    private readonly IEnvironment _environment;
    private readonly IGlobalDownloadTransferState _downloadTransferState;

    private bool _cancelling;
    private bool _retryErroredEnabled;
    private bool _cancelEnabled;
    private bool _transferInProgress;
    private bool _forceEmptyState;

    /// <summary>
    /// Read from the database on every access rather than cached, so each status recomputation sees
    /// the current flag.
    /// </summary>
    private bool LastBatchCancelled => _manualDownloadDatabase.LastBatchCanceled;

    /// <summary>
    /// When true, TabState reports EmptyState regardless of the base value.
    /// </summary>
    public bool ForceEmptyState
    {
        get => _forceEmptyState;
        set
        {
            // TabState's getter depends on this flag, so change notifications for TabState are
            // raised around the set; they fire even when the value does not actually change.
            this.RaisePropertyChanging(nameof(TabState));
            this.RaiseAndSetIfChanged(ref _forceEmptyState, value);
            this.RaisePropertyChanged(nameof(TabState));
        }
    }

    public override DriveWindowTabState TabState
    {
        get => ForceEmptyState ? DriveWindowTabState.EmptyState : base.TabState;
        set => base.TabState = value;
    }

    public bool IsEnumerating => _downloadService.IsEnumerating;

    public RestoreItemsViewModel TransferItemsViewModel { get; }

    public TransferMessageViewModel StatusMessageViewModel { get; }

    public bool Cancelling
    {
        get => _cancelling;
        set => this.RaiseAndSetIfChanged(ref _cancelling, value);
    }

    public bool RetryErroredEnabled
    {
        get => _retryErroredEnabled;
        set => this.RaiseAndSetIfChanged(ref _retryErroredEnabled, value);
    }

    public bool CancelEnabled
    {
        get => _cancelEnabled;
        set => this.RaiseAndSetIfChanged(ref _cancelEnabled, value);
    }

    public bool TransferInProgress
    {
        get => _transferInProgress;
        set => this.RaiseAndSetIfChanged(ref _transferInProgress, value);
    }

    /// <summary>
    /// Compares the OS version against Constants.ElCapitan; album downloads are offered only at or
    /// above it.
    /// </summary>
    public bool AlbumDownloadsEnabled => _environment.OSVersion >= Constants.ElCapitan;

    /// <summary>
    /// Null until Initialize runs; every WithScope call in WireStats and WireEvents attaches its
    /// subscription here.
    /// </summary>
    private CompositeDisposable? _scope;

    public RestoreTabViewModel(ISchedulers schedulers, RestoreItemsViewModel restoreItemsViewModel,
                               IManualDownloadService downloadService, IManualDownloadDatabase manualDownloadDatabase,
                               IObservable<ICloudDriveEvent> cloudDriveEvents,
                               IObservable<ITransferEvent> transferEvents, IDialogService dialogService,
                               ICustomerSettings customerSettings, IAppSyncFolder syncFolder, IEnvironment environment,
                               IGlobalDownloadTransferState downloadTransferState)
        : base(schedulers)
    {
        TransferItemsViewModel = restoreItemsViewModel;
        _downloadService = downloadService;
        _manualDownloadDatabase = manualDownloadDatabase;
        _cloudDriveEvents = cloudDriveEvents;
        _transferEvents = transferEvents;
        _dialogService = dialogService;
        _customerSettings = customerSettings;
        _syncFolder = syncFolder;
        _environment = environment;
        _downloadTransferState = downloadTransferState;
        StatusMessageViewModel = new TransferMessageViewModel();
        Initialize();
    }

    /// <summary>
    /// Returns the first selected folder, or an empty string when the dialog returns null or no
    /// selection.
    /// </summary>
    public string GetDownloadLocation()
    {
        var selectedFolder = _dialogService.ShowFolderSelectionDialog(Strings.clouddrive_desktop_statuswindow_selectdownloadlocation)?.FirstOrDefault();
        return selectedFolder ?? string.Empty;
    }

    /// <summary>
    /// Returns false when the user is refused a download into the sync folder. Otherwise it records
    /// the metric, starts the download on the thread pool and returns true at once without waiting
    /// for the download.
    /// </summary>
    public bool StartFolderDownload(CloudDriveDownloadViewModel cloudDownloadViewModel,
                                    string destinationPath)
    {
        if (IsTryingToDownloadIntoSyncPath(destinationPath))
        {
            return false;
        }

        App.AddBusinessMetric(BusinessMetrics.DownloadStart);
        var nodeId = cloudDownloadViewModel.CloudDrivePickerViewModel.SelectedNodeId;
        // The task is not awaited; a failure only surfaces as a logged warning in the
        // continuation.
        Task.Run(() => _downloadService.DownloadNodes(new[] { nodeId }, destinationPath))
            .ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    App.Logger.Warning(t.Exception, "Failed to download folders.");
                }
            });

        return true;
    }

    public bool StartAlbumDownload(CloudDriveDownloadViewModel cloudDownloadViewModel,
                                   string destinationPath)
    {
        if (IsTryingToDownloadIntoSyncPath(destinationPath))
        {
            return false;
        }

        App.AddBusinessMetric(BusinessMetrics.AlbumDownloadStart);
        // Projects each selected album to its node ID; an empty selection passes an empty array to
        // DownloadNodes.
        var albumNodeIds = cloudDownloadViewModel.AlbumPickerViewModel.SelectedAlbums.Select(amvm => amvm.AlbumMetadata.NodeID).ToArray();
        Task.Run(() => _downloadService.DownloadNodes(albumNodeIds, destinationPath))
            .ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    App.Logger.Warning(t.Exception, "Failed to download albums.");
                }
            });

        return true;
    }

    public override void SetFilter(TransferItemFilter filter)
    {
        if (TransferItemsViewModel != null)
        {
            TransferItemsViewModel.SelectedFilter = filter;
        }
    }

    protected override void HandleSelectedScreen(bool isSelected)
    {
        // Suspends item loading while the tab is hidden; clearing the flag triggers the reload
        // subscription in WireEvents.
        TransferItemsViewModel.TransferItemsLoadSuspended = !isSelected;
    }

    protected override void UpdateTabState()
    {
        // Shows the main tab while a transfer runs or any item has been counted, e.g. a finished
        // batch with TotalItemCount 4 stays on MainTab.
        TabState = TransferInProgress || StatusMessageViewModel.TotalItemCount != 0
                       ? DriveWindowTabState.MainTab
                       : DriveWindowTabState.EmptyState;
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing the scope ends every stats and event subscription before the items view model
        // is disposed.
        _scope?.Dispose();
        TransferItemsViewModel?.Dispose();
        base.Dispose(disposing);
    }

    protected override void WireEvents()
    {
        // Recomputes CancelEnabled once per second on the task pool, so cancelling becomes
        // available only while a transfer runs and no cancellation is under way.
        Observable.Interval(TimeSpan.FromSeconds(1), Schedulers.TimeBasedScheduler)
                  .ToUnit()
                  .ObserveOn(Schedulers.TaskpoolScheduler)
                  .Do(_ => { CancelEnabled = TransferInProgress && !Cancelling; })
                  .WithScope(_scope);

        // Any errored download status enables retry, even before the stats' failed count updates.
        _transferEvents.OfType<DownloadStatusEvent>()
                       .Where(e => e.Status == TransferStatus.Errored)
                       .Subscribe(_ => RetryErroredEnabled = true)
                       .WithScope(_scope);

        // A retry-errored-records event turns retry off again.
        _cloudDriveEvents.OfType<DownloadDatabaseRetryErroredRecordsEvent>()
                   .Subscribe(_ => RetryErroredEnabled = false)
                   .WithScope(_scope);

        // Fires only when suspension is cleared (the tab becomes selected), reloading the restore
        // items off the UI scheduler.
        TransferItemsViewModel.ObservableForPropertyValue(x => x.TransferItemsLoadSuspended)
                              .Where(c => !c)
                              .ObserveOn(Schedulers.TaskpoolScheduler)
                              .Subscribe(_ => TransferItemsViewModel.LoadRestoreItems())
                              .WithScope(_scope);

        base.WireEvents();
    }

    /// <summary>
    /// True only when the app is in sync mode, the destination lies under the sync folder, and the
    /// warning dialog's result is true. The &amp;&amp; chain shows the dialog only when the first
    /// two hold, and .Result blocks until the dialog completes.
    /// </summary>
    private bool IsTryingToDownloadIntoSyncPath(string destinationPath)
    {
        var isInSyncMode = _customerSettings.AppMode.HasFlag(AppMode.Sync);
        var isDownloadPathInSyncFolder = isInSyncMode && destinationPath.IsPathChildOf(_syncFolder.Path);

        return isInSyncMode && isDownloadPathInSyncFolder &&
               _dialogService.ShowWarning(
                   Strings.clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderheader,
                   Strings.clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderbody).Result;
    }

    private void Initialize()
    {
        // The scope must exist before WireStats and WireEvents attach subscriptions; RefreshState
        // in between sets the initial tab and flag values from current state.
        _scope = new CompositeDisposable();
        WireStats();
        RefreshState();
        WireEvents();
    }

    private void WireStats()
    {
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.InProgressCount)
            .Merge(_downloadTransferState.Stats.ObservableForPropertyValue(x => x.QueuedCount))
            .Subscribe(_ =>
            {
                // Remaining items are those in progress plus those queued, e.g. 2 in progress and
                // 5 queued give 7.
                var remainingItemCount = _downloadTransferState.Stats.InProgressCount + _downloadTransferState.Stats.QueuedCount;
                StatusMessageViewModel.RemainingItemCount = remainingItemCount;
                // Enumeration counts as in progress even when no item is queued yet, so the status
                // stays active while nodes are still being listed.
                StatusMessageViewModel.TransferInProgress = remainingItemCount > 0 || IsEnumerating;
            })
            .WithScope(_scope);

        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.InProgressBytes)
            .Merge(_downloadTransferState.Stats.ObservableForPropertyValue(x => x.QueuedBytes))
            .Subscribe(_ =>
            {
                // Remaining bytes follow the same in-progress plus queued sum as the item count.
                StatusMessageViewModel.RemainingBytes = _downloadTransferState.Stats.InProgressBytes +
                                                        _downloadTransferState.Stats.QueuedBytes;
            })
            .WithScope(_scope);

        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CompletedCount)
            .Subscribe(completedCount => StatusMessageViewModel.CompletedItemCount = completedCount)
            .WithScope(_scope);

        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CompletedBytes)
            .Subscribe(completedBytes => StatusMessageViewModel.CompletedBytes = completedBytes)
            .WithScope(_scope);

        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.FailedCount)
            .Subscribe(failedCount =>
            {
                StatusMessageViewModel.ErroredItemCount = failedCount;
                // The errored count and its display string are set together, so a count of zero
                // also clears the message to null.
                StatusMessageViewModel.ErroredItemsString = FormatStatusErrorMessageString(failedCount);
            })
            .WithScope(_scope);

        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CanceledCount)
            .Subscribe(canceledCount => StatusMessageViewModel.CanceledItemsCount = canceledCount)
            .WithScope(_scope);

        // Any change to these counts or to TransferInProgress recomputes the total, icon and
        // message, then refreshes state.
        Observable.Merge(
                      this.ObservableForPropertyValue(t => t.TransferInProgress).ToUnit(),
                      _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CanceledCount).ToUnit(),
                      _downloadTransferState.Stats.ObservableForPropertyValue(s => s.InProgressCount).ToUnit(),
                      _downloadTransferState.Stats.ObservableForPropertyValue(s => s.QueuedCount).ToUnit(),
                      _downloadTransferState.Stats.ObservableForPropertyValue(s => s.FailedCount).ToUnit(),
                      _downloadTransferState.Stats.ObservableForPropertyValue(s => s.TotalCount).ToUnit(),
                      _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CompletedCount).ToUnit())
                  .Subscribe(_ =>
                  {
                      StatusMessageViewModel.TotalItemCount = _downloadTransferState.Stats.TotalCount;
                      // The icon and message use TransferInProgress as it was before this pass,
                      // because RefreshState updates it afterwards; if it changes, that change
                      // re-enters this merged stream and the next pass recomputes with the new
                      // value.
                      StatusMessageViewModel.StatusIcon = GetStatusIcon();
                      StatusMessageViewModel.StatusMessageString =
                          FormatStatusMessageString(LastBatchCancelled && _downloadTransferState.Stats.CanceledCount > 0);
                      RefreshState();
                  })
                  .WithScope(_scope);
    }

    private void RefreshState()
    {
        UpdateTabState();
        // Copies the in-progress flag derived in WireStats, which includes enumeration, into this
        // view model.
        TransferInProgress = StatusMessageViewModel.TransferInProgress;
        RetryErroredEnabled = StatusMessageViewModel.ErroredItemCount > 0;
        if (_downloadTransferState.WorkerState != null)
        {
            // Cancelling is true only right after the aggregated worker went from Running to
            // Stopped.
            Cancelling = _downloadTransferState.WorkerState.State == AggregatedWorkerState.Stopped &&
                _downloadTransferState.WorkerState.PreviousState == AggregatedWorkerState.Running;
        }
        else
        {
            Cancelling = false;
        }
    }

    /// <summary>
    /// Precedence is transferring, then canceled, then completed with errors, then succeeded; e.g.
    /// with nothing queued, last batch canceled and 3 canceled, Canceled is shown even if some
    /// items failed.
    /// </summary>
    private TransferStatusMessageIcon GetStatusIcon()
    {
        if (TransferInProgress || _downloadTransferState.Stats.QueuedCount + _downloadTransferState.Stats.InProgressCount > 0)
        {
            return TransferStatusMessageIcon.Transferring;
        }

        if (LastBatchCancelled && _downloadTransferState.Stats.CanceledCount > 0)
        {
            return TransferStatusMessageIcon.Canceled;
        }

        return _downloadTransferState.Stats.FailedCount > 0
                   ? TransferStatusMessageIcon.CompletedWithErrors
                   : TransferStatusMessageIcon.Succeeded;
    }

    private string FormatStatusMessageString(bool lastBatchCanceled)
    {
        // The canceled message is chosen only after the transfer stops, and it passes canceled and
        // total counts unformatted.
        if (!TransferInProgress && lastBatchCanceled)
        {
            return string.Format(Strings.clouddrive_desktop_statuswindow_transferingmessage_canceled,
                _downloadTransferState.Stats.CanceledCount,
                _downloadTransferState.Stats.TotalCount);
        }

        // Picks the wording from the remaining count, then fills in completed and total counts
        // with culture group separators and the remaining bytes as a file size.
        var statusString = GetStatusString(_downloadTransferState.Stats.InProgressCount + _downloadTransferState.Stats.QueuedCount);
        return string.Format(statusString,
            _downloadTransferState.Stats.CompletedCount.ToString("N0"),
            _downloadTransferState.Stats.TotalCount.ToString("N0"),
            FileSize.ToString(_downloadTransferState.Stats.InProgressBytes + _downloadTransferState.Stats.QueuedBytes));
    }

    private string GetStatusString(int remainingCount)
    {
        var statusString = Strings.clouddrive_desktop_statuswindow_calculating;
        switch (remainingCount)
        {
            // With nothing remaining, a transfer still flagged as running and not cancelling shows
            // the calculating text instead of completed, covering enumeration before items are
            // queued.
            case 0:
                statusString = Strings.clouddrive_desktop_statuswindow_transferingmessage_download_completed;
                if (TransferInProgress && !Cancelling)
                {
                    statusString = Strings.clouddrive_desktop_statuswindow_calculating;
                }

                break;
            case 1:
                statusString = Strings.clouddrive_desktop_statuswindow_transferingmessage_download;
                break;
            // Counts above 1, and any negative count, use the plural wording.
            default:
                statusString = Strings.clouddrive_desktop_statuswindow_transferingmessage_download_plural;
                break;
        }

        return statusString;
    }

    /// <summary>
    /// Returns null for zero or negative counts so no error line is shown; otherwise the count is
    /// formatted with group separators, e.g. 1234 as 1,234 under an en-US culture.
    /// </summary>
    private static string? FormatStatusErrorMessageString(int erroredCount)
    {
        return erroredCount <= 0
                   ? null
                   : string.Format(Strings.clouddrive_desktop_statuswindow_transferingmessage_failed,
                       erroredCount.ToString("N0"));
    }
}
