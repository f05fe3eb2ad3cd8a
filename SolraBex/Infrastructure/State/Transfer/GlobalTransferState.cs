/*
 * Base for the global transfer states: it owns the event subscriptions that decide when Stats are
 * reloaded and re-evaluated, and it tracks the state of the matching transfer worker. The
 * constructor wires shared triggers, namely transfer database requery, cancel, start, stop and
 * enumerating events plus a periodic timer. It then lets the subclass add its own triggers through
 * InternalWireEvents, all in one disposable scope. Every trigger ends in Refresh, which runs the
 * subclass's InternalRefresh and then EvaluateState under a non-blocking lock. Disposal clears the
 * stats and drops all subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public abstract class GlobalTransferState : TransferState, IGlobalTransferState
    {
        private readonly ILogger _logger;
        private readonly IDisposable _subscriptions;
        private IPausableWorkerState _workerState;

        protected GlobalTransferState(
            [NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
            [NotNull] IObservable<ITransferEvent> transferEvents,
            [NotNull] TickTockTimer timer,
            [NotNull] IAppSettings appSettings,
            [NotNull] ISchedulers schedulers,
            [NotNull] IWorkersStateMachine workersStateMachine,
            [NotNull] ILogger logger)
        {
            _logger = logger;
            // This call is made from the base constructor, so InternalWireEvents executes before
            // any subclass constructor body has assigned its fields.
            _subscriptions = WireEvents(cloudDriveEvents, transferEvents, timer, appSettings, workersStateMachine, schedulers);
        }

        protected abstract void InternalRefresh();
        protected abstract void InternalWireEvents([NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
                                           [NotNull] IObservable<ITransferEvent> transferEvent,
                                           [NotNull] ISchedulers schedulers,
                                           [NotNull] CompositeDisposable scope);

        private IDisposable WireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents,
                                       IObservable<ITransferEvent> transferEvents,
                                       TickTockTimer timer,
                                       IAppSettings appSettings,
                                       IWorkersStateMachine workersStateMachine,
                                       ISchedulers schedulers)
        {
            // Collects every subscription made here and by the subclass, and is returned so
            // Dispose can release them all as one unit.
            var d = new CompositeDisposable();
            // Re-evaluate stats whenever there is any event coming from the transfer DbContext that is not
            // specially wired to a particular DbContext type.
            cloudDriveEvents.OfType<TransferDatabaseRequerySuggestedEvent>()
                            .ToUnit()
                            .Merge(cloudDriveEvents.OfType<TransferCanceledEvent>().ToUnit())
                            .Merge(cloudDriveEvents.OfType<TransferStartedEvent>().ToUnit())
                            .Merge(cloudDriveEvents.OfType<TransferStoppedEvent>().ToUnit())
                            .Merge(cloudDriveEvents.OfType<TransferEnumeratingEvent>().ToUnit())
                            .ObserveOn(schedulers.TaskpoolScheduler)
                            .Subscribe(_ => Refresh())
                            .WithScope(d);

            InternalWireEvents(cloudDriveEvents, transferEvents, schedulers, d);

            // Refresh every so many seconds.
            timer.TickEvery(() => TimeSpan.FromSeconds(appSettings.TransferStateAutoRefreshInSeconds),
                            _ => Refresh()).WithScope(d);

            // WorkerState is set once, from the first added worker whose type matches exactly; the
            // filter stops later additions from replacing it. A removal has no new items.
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => workersStateMachine.WorkerStates.CollectionChanged += h,
                h => workersStateMachine.WorkerStates.CollectionChanged -= h)
                      .ObserveOn(schedulers.TaskpoolScheduler)
                      .Where(_ => WorkerState == null)
                      .Select(changedEvents => changedEvents.EventArgs.NewItems?
                                                            .OfType<IPausableWorkerState>()
                                                            .FirstOrDefault(ws => ws.Worker.GetType() == TransferWorkerType))
                      .Subscribe(workerState => WorkerState = workerState)
                      .WithScope(d);

            return d;
        }

        
        /// <summary>
        /// Flag shared by every caller of Refresh through Interlock.TryLock and Interlock.Unlock;
        /// it keeps refreshes triggered by the event streams and by the timer from overlapping.
        /// </summary>
        private long _refreshLock;

        protected abstract Type TransferWorkerType { get; }

        public void Refresh()
        {
            // A refresh requested while another one is running is dropped, not queued, so the
            // change is only picked up by the next event or timer tick.
            if(!Interlock.TryLock(ref _refreshLock))
            {
                _logger.Debug("TransferState Refresh already in progress. Ignoring new Refresh request");
                return;
            }

            try
            {
                InternalRefresh();
                
                // After fetching the new data re-evaluate the state
                EvaluateState();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so it never reaches the Rx
                // subscription that called Refresh.
                _logger.Error(ex, "Failed to refresh and re-evaluate transfer state");
            }
            finally
            {
                // Releasing the flag in finally keeps one failed refresh from leaving it set and
                // blocking every later refresh.
                Interlock.Unlock(ref _refreshLock);
            }
        }

        /// <summary>
        /// Kept out of Json.NET serialization.
        /// </summary>
        [JsonIgnore]
        public IPausableWorkerState WorkerState
        {
            get => _workerState;
            private set => this.RaiseAndSetIfChanged(ref _workerState, value);
        }

        public virtual void Clear()
        {
            Stats.Clear();
        }

        public abstract Task<IEnumerable<JObject>> CreateReportData();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear runs before the subscriptions are disposed.
                Clear();
                _subscriptions?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
