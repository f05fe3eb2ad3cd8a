/*
 * Drives the sync status tab by turning app status, customer settings and sync transfer statistics
 * into item counts and display flags. The flags are configuring, syncing, pausing, resuming,
 * paused and synced, plus an error flag, and synced is set only when none of the others except
 * error is. Initialize subscribes to each source, seeding the first two with their current values,
 * and adds the subscriptions to one CompositeDisposable that Dispose releases before the child
 * SyncItemsViewModel. Worker state changes are handled on the task pool scheduler and rerun the
 * app-status logic before and after the pause flags. This ordering matters because syncing and
 * synced read the pause flags, and the pause flags read configuring.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.SyncTab
{
  public class SyncStatusTabViewModel : TabScreenViewModel
  {
    readonly IAppStatus _appStatus;
    readonly ICustomerSettings _customerSettings;
    readonly IGlobalSyncTransferState _syncTransferState;
    readonly CompositeDisposable _scope;

    bool _shouldShowError;
    int _remainingItems;
    int _erroredCount;

    /// <summary>
    /// Backing fields for the status flags; they are written only through the private setters
    /// below, so change notifications fire.
    /// </summary>
    bool _shouldShowConfiguring;
    bool _shouldShowSyncing;
    bool _shouldShowPausing;
    bool _shouldShowPaused;
    bool _shouldShowResuming;
    bool _shouldShowSynced;

    public SyncStatusTabViewModel( SyncItemsViewModel syncItemsViewModel, IAppStatus appStatus, ISchedulers schedulers, ICustomerSettings customerSettings, IGlobalSyncTransferState syncTransferState ) : base( schedulers )
    {
      if( syncItemsViewModel == null )
      {
        throw new ArgumentNullException( "syncItemsViewModel", "[NullGuard] syncItemsViewModel is null." );
      }
      if( appStatus == null )
      {
        throw new ArgumentNullException( "appStatus", "[NullGuard] appStatus is null." );
      }
      if( schedulers == null )
      {
        throw new ArgumentNullException( "schedulers", "[NullGuard] schedulers is null." );
      }
      if( customerSettings == null )
      {
        throw new ArgumentNullException( "customerSettings", "[NullGuard] customerSettings is null." );
      }
      if( syncTransferState == null )
      {
        throw new ArgumentNullException( "syncTransferState", "[NullGuard] syncTransferState is null." );
      }
      _appStatus = appStatus;
      _customerSettings = customerSettings;
      _syncTransferState = syncTransferState;
      SyncItemsViewModel = syncItemsViewModel;
      // The tab shows its main content only when the sync flag is set in the app mode and shows
      // the empty state otherwise. Initialize reapplies the same rule on every settings change.
      TabState = customerSettings.AppMode.HasFlag( AppMode.Sync ) ? DriveWindowTabState.MainTab : DriveWindowTabState.EmptyState;
      _scope = new CompositeDisposable();
      Initialize();
    }

    void Initialize()
    {
      // StartWith pushes the current status first, so the flags are computed during construction
      // instead of waiting for the first change.
      _appStatus.Changed
                .StartWith( _appStatus )
                .Subscribe( RefreshAppStatus )
                .WithScope( _scope );

      _customerSettings.Changed
                       .StartWith( _customerSettings )
                       .Subscribe( x =>
                                   {
                                       TabState = x.AppMode.HasFlag( AppMode.Sync ) ? DriveWindowTabState.MainTab : DriveWindowTabState.EmptyState;
                                   } )
                       .WithScope( _scope );

      // A change to either count recomputes the sum from both current values; for example, 2 in
      // progress and 5 queued gives 7.
      Observable.Merge
               ( _syncTransferState.Stats.ObservableForPropertyValue( s => s.InProgressCount ), _syncTransferState.Stats.ObservableForPropertyValue( x => x.QueuedCount ) )
               .Subscribe( _ =>
                           {
                             RemainingItems = _syncTransferState.Stats.InProgressCount + _syncTransferState.Stats.QueuedCount;
                           } )
               .WithScope( _scope );

      _syncTransferState.Stats
                       .ObservableForPropertyValue( s => s.FailedCount )
                       .Subscribe( failedCount =>
                                   {
                                     ErroredCount = failedCount;
                                     // The error flag follows the failed count: 0 hides it, and
                                     // any positive count shows it.
                                     ShouldShowError = ErroredCount > 0;
                                   } )
                       .WithScope( _scope );

      // Null worker states are skipped. Each new worker state gets its own nested subscription to
      // its State, which is added to _scope and so lives until the view model is disposed.
      _syncTransferState
                      .ObservableForPropertyValue( x => x.WorkerState )
                      .Where( x => x != null )
                      .ObserveOn( Schedulers.TaskpoolScheduler )
                      .Subscribe( workerState =>
                                  {
                                    _scope.Add( workerState.ObservableForPropertyValue( x => x.State )
                                                                .ObserveOn( Schedulers.TaskpoolScheduler )
                                                                .Subscribe( currentState =>
                                                                            {
                                                                              RefreshWorkerState( workerState, currentState, _appStatus );
                                                                            } ) );
                                  } )
                      .WithScope( _scope );

      WireEvents();
    }

    protected override void Dispose( bool disposing )
    {
      // Subscriptions are released before the child view model they would otherwise keep updating
      // is disposed.
      _scope.Dispose();
      SyncItemsViewModel.Dispose();
      base.Dispose( disposing );
    }

    /// <inheritdoc />
    public override void SetFilter( TransferItemFilter filter )
    {
      // Only Failed and Syncing pass through; any other filter falls back to Syncing.
      switch(filter)
      {
        case TransferItemFilter.Failed:
        case TransferItemFilter.Syncing:
          SyncItemsViewModel.SelectedFilter = filter;
          break;
        default:
          SyncItemsViewModel.SelectedFilter = TransferItemFilter.Syncing;
          break;
      }
    }

    protected override void HandleSelectedScreen( bool isSelected )
    {
      // Item loading is suspended whenever the tab is not selected and resumes once it is.
      SyncItemsViewModel.SyncItemsLoadSuspended = !isSelected;
    }

    public SyncItemsViewModel SyncItemsViewModel { get; }

    public int RemainingItems
    {
      get { return _remainingItems; }
      // RaiseAndSetIfChanged raises a property change only when the value actually differs.
      private set { this.RaiseAndSetIfChanged( ref _remainingItems, value ); }
    }

    public int ErroredCount
    {
      get { return _erroredCount; }
      private set { this.RaiseAndSetIfChanged( ref _erroredCount, value ); }
    }

    public bool ShouldShowConfiguring
    {
      get { return _shouldShowConfiguring; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowConfiguring, value ); }
    }

    public bool ShouldShowPaused
    {
      get { return _shouldShowPaused; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowPaused, value ); }
    }

    public bool ShouldShowPausing
    {
      get { return _shouldShowPausing; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowPausing, value ); }
    }

    public bool ShouldShowResuming
    {
      get { return _shouldShowResuming; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowResuming, value ); }
    }

    public bool ShouldShowSyncing
    {
      get { return _shouldShowSyncing; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowSyncing, value ); }
    }

    public bool ShouldShowSynced
    {
      get { return _shouldShowSynced; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowSynced, value ); }
    }

    public bool ShouldShowError
    {
      get { return _shouldShowError; }
      private set { this.RaiseAndSetIfChanged( ref _shouldShowError, value ); }
    }

    void RefreshAppStatus( IAppStatus appStatus )
    {
      // The first call refreshes Synced from the flags as they stand. The final call repeats it
      // after Configuring and Syncing change, so Synced never lags them.
      RefreshSyncedState();

      // Configuring is set before Syncing because the syncing expression reads it.
      ShouldShowConfiguring = appStatus.IsColdBooting;

      // Syncing needs the app to report syncing and no pause, resume or configuring state; for
      // example, IsSyncing true while Paused is shown yields false.
      ShouldShowSyncing = appStatus.IsSyncing && !ShouldShowPaused && !ShouldShowPausing && !ShouldShowResuming && !ShouldShowConfiguring;

      RefreshSyncedState();
    }

    void RefreshWorkerState( IWorkerState syncWorkerState,
                             AggregatedWorkerState currentState, IAppStatus appStatus )
    {
      // Runs first so ShouldShowConfiguring is current before the pause flags below read it.
      RefreshAppStatus( appStatus );

      // The worker reports Transitioning in both directions; the previous state decides the label.
      // Coming from Running it is pausing, coming from Paused it is resuming.
      ShouldShowPausing = currentState == AggregatedWorkerState.Transitioning
                          && syncWorkerState.PreviousState == AggregatedWorkerState.Running
                          && !ShouldShowConfiguring;

      ShouldShowResuming = currentState == AggregatedWorkerState.Transitioning
                           && syncWorkerState.PreviousState == AggregatedWorkerState.Paused
                           && !ShouldShowConfiguring;

      // Example: State Paused with no cold boot sets Paused to true, while Transitioning from
      // Running instead sets Pausing to true and Paused to false.
      ShouldShowPaused = currentState == AggregatedWorkerState.Paused && !ShouldShowConfiguring;
      // Runs again so Syncing and Synced are recomputed against the new pause flags.
      RefreshAppStatus( appStatus );
    }

    void RefreshSyncedState()
    {
      // Synced is the fallback: it is true only when no other status flag except the error flag is
      // set.
      ShouldShowSynced = !ShouldShowSyncing && !ShouldShowResuming && !ShouldShowPaused && !ShouldShowPausing && !ShouldShowConfiguring;
    }

    /// <summary>
    /// Does nothing here; the tab state is set instead by the constructor and the settings
    /// subscription.
    /// </summary>
    protected override void UpdateTabState()
    {
    }
  }
}
