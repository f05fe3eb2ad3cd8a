/*
 * Tracks background workers and drives them through start, stop, pause, resume, interrupt and
 * refresh. It keeps one IWorkerState per worker in WorkerStates and a summary value in
 * GlobalState. Most operations move a worker's state to Transitioning, call the worker, and then
 * set the new state on success or restore the earlier one on failure. A single-slot semaphore runs
 * one operation at a time, and a plain lock guards the collection; when both are taken, the
 * semaphore is taken first. Availability events, a periodic health check, sync events,
 * customer-settings changes and worker crashes all feed back into these same operations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Workers;
using Autofac.Core.Registration;
using DynamicData.Binding;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
    /// <summary>
    /// Serves as the single owner of worker registrations: every state entry is created, replaced
    /// or read through this class while holding _statesLock.
    /// </summary>
    public sealed class WorkersStateMachine : ReactiveLiteObject, IWorkersStateMachine
    {
        private readonly IAppSettings _appSettings;
        private readonly IClock _clock;
        private readonly LateBound<IAppRestart> _appRestart;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds every subscription made in WireEvents so that Dispose can end them together.
        /// </summary>
        private readonly IDisposable _eventsSubscription;
        /// <summary>
        /// Has a count of one, so only one operation that waits on it runs at a time. It is not
        /// reentrant, so a method already holding it must not call SafeRun or another method that
        /// waits on it, or it will wait forever.
        /// </summary>
        private readonly SemaphoreSlim _opsLock;
        /// <summary>
        /// Guards every read and write of WorkerStates. Where both locks are used, it is taken
        /// inside _opsLock.
        /// </summary>
        private readonly object _statesLock;
        /// <summary>
        /// Backing field for GlobalState; change notifications are raised through the property
        /// setter.
        /// </summary>
        private AggregatedWorkerState _globalState;

        /// <summary>
        /// Only four dependencies are null-checked and stored. The detectors, event stream,
        /// schedulers, settings and timer are used only to wire subscriptions in WireEvents.
        /// </summary>
        public WorkersStateMachine(IAppSettings appSettings,
            IClock clock,
            LateBound<IAppRestart> appRestart,
            INetworkDetector networkDetector,
            IServiceDetector serviceDetector,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            ISchedulers schedulers,
            Mutable<ICustomerSettings> customerSettings,
            TickTockTimer timer,
            ILogger logger)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _appRestart = appRestart ?? throw new ArgumentNullException(nameof(appRestart));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Starts as Running before any worker has been added; the health check and the
            // operations correct it later.
            GlobalState = AggregatedWorkerState.Running;
            _statesLock = new object();
            _opsLock = new SemaphoreSlim(1);
            WorkerStates = new ObservableCollectionExtended<IWorkerState>();
            // Wiring comes last because handlers can fire at once and need _statesLock, _opsLock
            // and WorkerStates to be assigned already.
            _eventsSubscription = WireEvents(networkDetector, serviceDetector, cloudDriveEvents, customerSettings, timer, schedulers);
        }

        /// <summary>
        /// Entries are added and removed under _statesLock. AddAndStart keeps at most one entry per
        /// worker instance.
        /// </summary>
        public IObservableCollection<IWorkerState> WorkerStates { get; }

        //Operations
        /// <summary>
        /// Add and start worker as an enabled member of the Worker Management subscription
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> AddAndStart<TWorker>() where TWorker : class, IWorker
        {
            //Suspend manager updates
            await _opsLock.WaitAsync().ConfigureAwait(false);

            bool opSuccess;
            try
            {
            // Resolves straight from the Locator rather than through GetWorker, so the instance is
            // whatever the container hands out for TWorker.
            var worker = Locator.Current.GetService<TWorker>();

            // A worker restarted after a crash (ForceStopped) keeps its state, and with it the
            // crashes counted against WorkerMaxRestarts; any other start gets a fresh state.
            IWorkerState workerState;
            lock (_statesLock)
            {
                // Worker equality here is a reference comparison on the instance. Only an entry
                // left in ForceStopped is reused; one that is Stopped or Paused is replaced by a
                // fresh state below.
                workerState = WorkerStates.SingleOrDefault(x => x.Worker == worker && x.State == AggregatedWorkerState.ForceStopped);
            }
            // Picks a PausableWorkerState when the worker can pause. Pause, Resume and PauseAll
            // look only among pausable states, so a plain WorkerState would make those calls skip
            // the worker.
            workerState = workerState ?? (worker is IPausableWorker pausable ? new PausableWorkerState(pausable) : new WorkerState(worker));
            // Captures workerState, so a crash reported through this callback is counted on the
            // same state object that is registered below.
            async void OnCrash(Exception e)
            {
                await OnWorkerCrashed<TWorker>(e, workerState).ConfigureAwait(false);
            }

            // The helper reports two flags: opSuccess becomes the return value, and
            // isWorkerStarted alone decides whether the state is promoted to Running.
            bool isWorkerStarted;
            (opSuccess, isWorkerStarted) = await OperationsHelper.AddAndStart(worker.Start, OnCrash).ConfigureAwait(false);

            //Register state regardless of success or not
            //Worker management will try fix it
            lock (_statesLock)
            {
                //NOTE: Remove existing state if any
                if (WorkerStates.SingleOrDefault(x => x.Worker == worker) is IWorkerState existingState)
                    WorkerStates.Remove(existingState);

                // Removing any earlier entry for the same instance before adding keeps one state
                // per worker. The SingleOrDefault lookups elsewhere would throw
                // InvalidOperationException if there were two.
                WorkerStates.Add(workerState);
            }
            
            // The state keeps the one it had (Transitioning when new, ForceStopped after a crash)
            // unless the start is confirmed, so a failed start leaves an entry for the health
            // check to act on.
            if (isWorkerStarted)
                workerState.Refresh(AggregatedWorkerState.Running);

            }
            finally
            {
                // Released on every path, including when resolving or starting the worker throws.
                _opsLock.Release();
            }

            // Logging happens after the semaphore is released, so it does not hold up other
            // operations.
            if (opSuccess)
                _logger.Information($"Completed AddAndStart on {typeof(TWorker).Name} ");
            else
                _logger.Information($"Failed to AddAndStart on {typeof(TWorker).Name} ");

            return opSuccess;
        }

        /// <summary>
        /// Decides between restarting the crashed worker and restarting the whole app. The decision
        /// is based on how many crashes the worker's state has recorded.
        /// </summary>
        private async Task OnWorkerCrashed<TWorker>(Exception unhandledException, IWorkerState workerState)
            where TWorker : class, IWorker
        {
            // The third argument is the start of the restart window. For example, with
            // WorkerMaxRestartsWindowInSeconds at 60 it is one minute before now.
            workerState.ReportCrash(unhandledException, _clock.Now, _clock.Now.AddSeconds(-_appSettings.WorkerMaxRestartsWindowInSeconds));

            // Counts the crash times the state holds after ReportCrash. For example, with
            // WorkerMaxRestarts at 3 and three entries held, 3 >= 3 takes the app-restart branch
            // instead of restarting the worker.
            var crashCount = workerState.CrashReportingTimes.Count;

            //NOTE: Disaster Recovery Scheme : Stop Restarting, Force Stop and Alert
            if (crashCount >= _appSettings.WorkerMaxRestarts)
            {
                _logger.Fatal($"Worker {workerState.Worker.GetType().Name}\nwas force-stopped too many times in last {_appSettings.WorkerMaxRestartsWindowInSeconds} seconds.");

                // Records the worker's own too-many-restarts metric and then the generic
                // background crash metric.
                App.AddHealthMetric(workerState.Worker.WorkerRestartedTooManyTimesMetric);

                App.AddHealthMetric(HealthMetrics.Crash.Background);

                CrashFrequencyHelper.Instance.IncrementCrashFrequencyCounter();

                //Try to force-stop app and restart
                _appRestart.Invoke()?.Restart();

                return;
            }

            // The action runs only after Stop succeeds and marks the state ForceStopped.
            // AddAndStart then finds and reuses that same state, so the crash times carry over to
            // the next crash check.
            await Restart<TWorker>(() => workerState.Refresh(AggregatedWorkerState.ForceStopped)).ConfigureAwait(false);
        }

        /// <summary>
        /// Stop worker as a disabled member of the Worker Management subscription
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> Stop<TWorker>() where TWorker : class, IWorker
        {
            //NOTE: get the PausableWorker from ServiceLocator to avoid resolving a new one
            var worker = GetWorker<TWorker>();

            //Suspend manager updates
            await _opsLock.WaitAsync().ConfigureAwait(false);

            bool opSuccess = false;
            // Both locks stay held while worker.Stop is waited on synchronously, so no other
            // operation or collection change can interleave with this transition.
            lock (_statesLock)
            {
                try
                {
                    if (WorkerStates.SingleOrDefault(x => x.Worker == worker) is IWorkerState workerState)
                    {
                        // Remembers the current state so a failed stop can put it back. For
                        // example, Running goes to Transitioning, and back to Running if Stop
                        // returns false.
                        var fallbackState = workerState.State;
                        workerState.Refresh(AggregatedWorkerState.Transitioning);
                        opSuccess = worker.Stop().GetAwaiter().GetResult();
                        workerState.Refresh(opSuccess ? AggregatedWorkerState.Stopped : fallbackState);
                    }
                    else
                    {
                        // An unregistered worker counts as already stopped. This lets Restart go
                        // on to AddAndStart for a worker that was never started.
                        opSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    // A throwing Stop leaves opSuccess false, so the method reports failure after
                    // logging.
                    _logger.Error(ex, $"worker state creation failed | GetType: {worker?.GetType().ToString() ?? "null"}");
                }
            }

            // The release sits outside the lock block. It is still reached after a caught
            // exception, because the catch is inside that block.
            _opsLock.Release();

            if (opSuccess)
                _logger.Information($"Completed Stop on {typeof(TWorker).Name} ");
            else
                _logger.Information($"Failed to Stop on {typeof(TWorker).Name} ");

            return opSuccess;
        }

        /// <summary>
        /// Combination of Stops and AddAndStarts the specified worker
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> Restart<TWorker>(Action intermediateAction = null) where TWorker : class, IWorker
        {
            // Stop and AddAndStart each take and release _opsLock on their own, so another
            // operation can run between the two halves.
            var componentName = typeof(TWorker).Name;

            var opSuccess = await Stop<TWorker>().ConfigureAwait(false);

            // The intermediate action runs only after a successful stop. If Stop fails, neither it
            // nor AddAndStart runs, and false is returned.
            if (opSuccess)
                intermediateAction?.Invoke();

            if (opSuccess)
                opSuccess = await AddAndStart<TWorker>().ConfigureAwait(false);

            _logger.Information($"Completed {nameof(Restart)} on {componentName} | Result = {opSuccess}");
            return opSuccess;
        }
        
        /// <summary>
        /// Pause worker as a enabled member of the Worker Management subscription and pauses the worker
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> Pause<TWorker>(PauseSource pauseSource) where TWorker : class, IPausableWorker
        {
            // GetWorker throws if the worker can be found neither among the states nor in the
            // Locator, so the call never returns null here.
            var worker = GetWorker<TWorker>();

            var pausableWorker = worker as IPausableWorker;

            //This should have been called from a IPausableWorker
            if (pausableWorker == null)
            {
                Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IPausableWorker)");
                return false;
            }

            IPausableWorkerState workerState;

            lock (_statesLock)
            {
                // The lookup is by instance among pausable states. A worker that was never started
                // through AddAndStart has no entry, and pausing it is treated as done.
                workerState = WorkerStates.OfType<IPausableWorkerState>().SingleOrDefault(x => x.Worker == pausableWorker);

                //NOTE: Worker is not registered in Subscription
                if (workerState == null)
                    return true;
            }

            var fallbackState = workerState.State;
            // Keeps the existing pause sources while in transition, so the OR below adds to them
            // instead of replacing them.
            workerState.Refresh(AggregatedWorkerState.Transitioning, workerState.PauseSource);

            var opSuccess = false;
            try
            {
                //NOTE: Do not run pause when worker is already paused
                opSuccess = fallbackState.HasFlag(AggregatedWorkerState.Paused) ||
                            await SafeRun(pausableWorker.Pause, typeof(TWorker).Name, nameof(Pause)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // SafeRun logs and rethrows, so a throwing Pause ends up here and is passed to the
                // worker's UnhandledException delegate.
                worker.UnhandledException.Invoke(ex);
            }
            finally
            {
                // Runs whether or not an exception occurred. On failure the earlier state is
                // restored and the pause sources are set to None.
                if (opSuccess)
                    workerState.Refresh(AggregatedWorkerState.Paused, workerState.PauseSource | pauseSource);
                else
                    workerState.Refresh(fallbackState, PauseSource.None);
            }

            return opSuccess;
        }

        /// <summary>
        /// Resume worker as an enabled member of the Worker Management subscription and wake it up
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> Resume<TWorker>(PauseSource? pauseSourceFilter = null) where TWorker : class, IPausableWorker
        {
            var worker = GetWorker<TWorker>();

            var pausableWorker = worker as IPausableWorker;

            //This should have been called from a IPausableWorker
            if (pausableWorker == null)
            {
                Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IPausableWorker)");
                return false;
            }

            IPausableWorkerState workerState;

            lock (_statesLock)
            {
                workerState = WorkerStates.OfType<IPausableWorkerState>().SingleOrDefault(x => x.Worker == pausableWorker);

                //NOTE: Worker is not registered in Subscription or already Running so Resume doesn't need to be called
                if (workerState == null || workerState.State == AggregatedWorkerState.Running)
                    return true;
            }
            //NOTE: State Management Pattern : Load State > Transition State > Run ResumeTask > ResumeTask Completes & Release State
            var fallbackState = workerState.State;
            // Keeps the pause sources through the transition, because RunResume compares them with
            // the filter.
            workerState.Refresh(AggregatedWorkerState.Transitioning, workerState.PauseSource);

            bool opSuccess = false;
            try
            {
                // RunResume decides whether Resume is actually called and sets the final state.
                // SafeRun takes _opsLock only for the worker call itself.
                opSuccess = await RunResume(() => SafeRun(pausableWorker.Resume, typeof(TWorker).Name, nameof(Resume)), workerState, fallbackState, pauseSourceFilter).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by SafeRun reach the worker's UnhandledException delegate,
                // and false is returned.
                worker.UnhandledException.Invoke(ex);
            }

            return opSuccess;
        }

        /// <summary>
        /// Resume worker as an enabled member of the Worker Management subscription and wake it up
        /// </summary>
        /// <returns></returns>
        private static async Task<bool> RunResume(Func<Task<bool>> resumeTask, IPausableWorkerState workerState, AggregatedWorkerState fallbackState, PauseSource? pauseSourceFilter = null)
        {
            //NOTE: Only apply resume if PauseSource Filter > Null or Same as PauseSource
            if (pauseSourceFilter == null || workerState.PauseSource == pauseSourceFilter.Value)
            {
                // For example, with a NetworkPaused filter and a worker paused only for
                // NetworkPaused, the values match and Resume is called.
                var opSuccess = await resumeTask().ConfigureAwait(false);

                if (opSuccess)
                {
                    // A successful resume clears every pause source, since the worker is running
                    // again.
                    workerState.Refresh(AggregatedWorkerState.Running, PauseSource.None);
                }
                else //NOTE: Don't wake to prevent any further errors
                {
                    // On a failed resume the worker stays in its earlier state with the same
                    // sources, so a later call can try again.
                    workerState.Refresh(fallbackState, workerState.PauseSource);
                }

                return opSuccess;
            }

            //NOTE: This caters for situations where a worker was paused (e.g. by System) before another Pause (e.g. By User)
            if (workerState.PauseSource.HasFlag(pauseSourceFilter.Value))
            {
                // Clears just the filtered flag. For example, NetworkPaused | ServicePaused with a
                // NetworkPaused filter leaves ServicePaused, and the worker stays paused.
                var newPauseSource = workerState.PauseSource & ~pauseSourceFilter.Value;

                workerState.Refresh(fallbackState, newPauseSource);
            }
            else
            {
                // A filter whose flag the worker does not carry changes nothing except ending the
                // Transitioning state.
                workerState.Refresh(fallbackState, workerState.PauseSource);
            }

            return true;
        }

        /// <summary>
        /// Interrupts the worker. This returns the AggregatedWorkerState back to its previous state.
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> Interrupt<TWorker>(PauseSource pauseSource, Action intermediateAction = null, Action<TWorker> preAction = null) where TWorker : class, IPausableWorker
        {
            // Runs on the thread pool and never takes _opsLock, so an interrupt can overlap other
            // operations.
            var result = await Task.Run(async () =>
            {
                var name = typeof(TWorker).Name;

                var worker = GetWorker<TWorker>();

                var pausableWorker = worker as IPausableWorker;

                //This should have been called from a IPausableWorker
                if (pausableWorker == null)
                {
                    Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IPausableWorker)");
                    return false;
                }

                IPausableWorkerState workerState;

                lock (_statesLock)
                {
                    workerState = WorkerStates.OfType<IPausableWorkerState>().SingleOrDefault(x => x.Worker == pausableWorker);
                }

                // An unregistered worker is still interrupted; only the state updates are skipped
                // through the null-conditional calls.
                workerState?.Refresh(AggregatedWorkerState.Transitioning, workerState.PauseSource);

                //NOTE: run custom logic (usually graceful shutdown) before interruption
                preAction?.Invoke(worker);

                // The intermediate action is handed to the worker, which decides when to run it
                // during the interrupt.
                var opSuccess = await pausableWorker.Interrupt(intermediateAction).ConfigureAwait(false);

                // Puts back the state the entry reports as previous, keeping the pause sources.
                // This way the interrupt leaves no lasting state change.
                workerState?.Refresh(workerState.PreviousState, workerState.PauseSource);

                _logger.Information($"Completed {nameof(Interrupt)} on {name} | Result = {opSuccess}");
                
                return opSuccess;
            });

            return result;
        }

        /// <summary>
        /// Calls Refresh on IRefreshable Workers
        /// </summary>
        /// <typeparam name="TWorker"></typeparam>
        /// <returns></returns>
        public async Task<bool> Refresh<TWorker>() where TWorker : class, IRefreshableWorker
        {
            // Uses no worker state at all. A refresh does not change what WorkerStates records,
            // and it works even for a worker with no entry.
            var worker = GetWorker<TWorker>();

            var refreshableWorker = worker as IRefreshableWorker;

            //This should have been called from a IRefreshableWorker
            if (refreshableWorker == null)
            {
                Assume.ShouldNotHappen("This cannot be invoked by a worker that is not typeof(IRefreshableWorker)");
                return false;
            }

            bool opSuccess = false;
            try
            {
                // Runs under _opsLock through SafeRun. A rethrown exception is passed to the
                // worker's UnhandledException delegate, and false is returned.
                opSuccess = await SafeRun(refreshableWorker.RefreshCustomerSettings, typeof(TWorker).Name, nameof(Refresh)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                worker.UnhandledException.Invoke(ex);
            }

            return opSuccess;
        }

        /// <summary>
        /// Calls Pause on all IPausable workers
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PauseAll(PauseSource pauseSource)
        {
            var opSuccess = true;

            // Remembers the summary so it can be restored if any worker fails to pause.
            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;

            try
            {
                // The wait is inside the try, so the finally both releases the semaphore and
                // settles GlobalState on every exit.
                await _opsLock.WaitAsync().ConfigureAwait(false);

                IEnumerable<IPausableWorkerState> pausableWorkerStates;

                lock (_statesLock)
                {
                    // Matches the concrete PausableWorkerState class, which is the type
                    // AddAndStart creates for pausable workers.
                    pausableWorkerStates = WorkerStates.OfType<PausableWorkerState>();
                }

                foreach (var pausableWorkerState in pausableWorkerStates)
                {
                    if (pausableWorkerState.Worker is IPausableWorker pausableWorker)
                    {
                        var typeName = pausableWorker.GetType().Name;

                        _logger.Information($"Running Pause on {typeName} | Pause Source: {pauseSource}");

                        var previousState = pausableWorkerState.State;
                        pausableWorkerState.Refresh(AggregatedWorkerState.Transitioning, pausableWorkerState.PauseSource);

                        //Do not run pause when worker is already paused
                        bool opSuccessOnSingleWorker;
                        // Already-paused workers are not called again, but they still gain the new
                        // source on the next step.
                        if (previousState.HasFlag(AggregatedWorkerState.Paused))
                        {
                            opSuccessOnSingleWorker = true;
                        }
                        else
                        {
                            opSuccessOnSingleWorker = await pausableWorker.Pause().ConfigureAwait(false);
                        }

                        if (opSuccessOnSingleWorker)
                        {
                            // Adds the new source to any existing ones. For example, ServicePaused
                            // plus a NetworkPaused pause gives ServicePaused | NetworkPaused.
                            pausableWorkerState.Refresh(AggregatedWorkerState.Paused, pausableWorkerState.PauseSource | pauseSource);
                            _logger.Information($"Completed Pause on {typeName}");
                        }
                        else
                        {
                            pausableWorkerState.Refresh(previousState, pausableWorkerState.PauseSource);
                            _logger.Information($"Failed to run Pause on {typeName}");
                        }

                        // One failing worker makes the overall result false, but the loop still
                        // visits the rest.
                        opSuccess &= opSuccessOnSingleWorker;
                    }
                }
            }
            catch (Exception ex)
            {
                // A thrown exception ends the loop, so workers after the failing one are not
                // visited in this call.
                _logger.Error(ex, $"Failed to run {nameof(PauseAll)} operation on all IPausableWorker");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();

                // GlobalState becomes Paused only when every pausable worker succeeded; otherwise
                // the value from before the call comes back.
                if (opSuccess)
                    GlobalState = AggregatedWorkerState.Paused;
                else
                    GlobalState = fallbackState;
            }

            return opSuccess;
        }

        /// <summary>
        /// Calls Resume on all paused IPausable workers
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ResumeAll(PauseSource? pauseSourceFilter = null)
        {
            var opSuccess = true;

            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;

            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);

                IEnumerable<IPausableWorkerState> pausableWorkerStates;

                lock (_statesLock)
                {
                    // Only states with the Paused flag are candidates. Running or Stopped workers
                    // are never resumed here.
                    pausableWorkerStates = WorkerStates.OfType<PausableWorkerState>().Where(x => x.State.HasFlag(AggregatedWorkerState.Paused));
                }

                foreach (var pausableWorkerState in pausableWorkerStates)
                {
                    if (pausableWorkerState.Worker is IPausableWorker pausableWorker)
                    {
                        var typeName = pausableWorker.GetType().Name;

                        _logger.Information("Running Resume on " + typeName);

                        var previousState = pausableWorkerState.State;

                        // Marks the worker as transitioning before RunResume. RunResume then
                        // either resumes it or returns it to previousState with its sources
                        // adjusted by the filter.
                        pausableWorkerState.Refresh(AggregatedWorkerState.Transitioning, pausableWorkerState.PauseSource);

                        // A worker kept paused because other sources remain still counts as a
                        // success here, since RunResume returns true in that case.
                        var opSuccessOngingleWorker = await RunResume(pausableWorker.Resume, pausableWorkerState, previousState, pauseSourceFilter).ConfigureAwait(false);

                        opSuccess &= opSuccessOngingleWorker;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to run PauseAll operation on all IPausableWorker");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();

                lock (_statesLock)
                {
                    // GlobalState becomes Running if any worker is running, even after a partial
                    // failure; otherwise the value from before the call is restored.
                    GlobalState = WorkerStates.Any(x => x.State == AggregatedWorkerState.Running)
                        ? AggregatedWorkerState.Running
                        : fallbackState;
                }
            }

            return opSuccess;
        }

        /// <summary>
        /// Calls Stop on all workers, or on those matching the predicate
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StopAll(Func<IWorker, bool> workersToStopPredicate = null)
        {
            var opSuccess = true;

            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;

            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);

                IDictionary<IWorker, IWorkerState> workerStates;

                lock (_statesLock)
                {
                    //Check if StopPredicate Exists
                    if (workersToStopPredicate == null)
                    {
                        // ToDictionary copies the entries while still under the lock, so the loop
                        // below works on a fixed set. A worker instance appearing twice would
                        // throw ArgumentException, which the catch turns into false.
                        workerStates = WorkerStates.ToDictionary(w => w.Worker, w => w);
                    }
                    else
                    {
                        // The predicate is called for each entry while _statesLock is held, so it
                        // must not wait on either lock.
                        workerStates = WorkerStates.Where(w => workersToStopPredicate.Invoke(w.Worker)).ToDictionary(w => w.Worker, w => w);
                    }
                }

                foreach (var keyValuePair in workerStates)
                {
                    var worker = keyValuePair.Key;
                    var workerState = keyValuePair.Value;

                    var workerName = worker.GetType().Name;

                    _logger.Information($"Running {nameof(Stop)} on {workerName}");

                    var fallBackState = workerState.State;
                    // The state is set directly, with no pause source, because stopping applies to
                    // every kind of worker.
                    workerState.Refresh(AggregatedWorkerState.Transitioning);

                    var opSuccessOngingleWorker = await worker.Stop().ConfigureAwait(false);

                    if (opSuccessOngingleWorker)
                    {
                        workerState.Refresh(AggregatedWorkerState.Stopped);

                        _logger.Information($"Completed {nameof(Stop)} on {workerName}");
                    }
                    else
                    {
                        // A worker that refuses to stop returns to the state it had before this
                        // pass.
                        workerState.Refresh(fallBackState);

                        _logger.Information($"Failed to run {nameof(Stop)} on {workerName}");
                    }

                    opSuccess &= opSuccessOngingleWorker;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to run {nameof(StopAll)} operation on all IWorker");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();

                lock (_statesLock)
                {
                    // Stopped is set only if all calls succeeded and every entry has the Stopped
                    // flag. With a predicate, unselected workers that are still running keep the
                    // old value. An empty collection satisfies All and yields Stopped.
                    GlobalState = opSuccess && WorkerStates.All(x => x.State.HasFlag(AggregatedWorkerState.Stopped))
                        ? AggregatedWorkerState.Stopped
                        : fallbackState;
                }
            }

            return opSuccess;
        }

        /// <summary>
        /// Calls Refresh on all IRefreshable workers
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RefreshAll()
        {
            var opSuccess = true;

            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);

                IEnumerable<IWorkerState> workerStates;

                lock (_statesLock)
                {
                    // Selects by worker interface rather than state type, so refreshable workers
                    // of either state kind are included.
                    workerStates = WorkerStates.Where(x => x.Worker is IRefreshableWorker);
                }

                foreach (var workerState in workerStates)
                {
                    if (workerState.Worker is IRefreshableWorker refreshableWorker)
                    {
                        var workerName = refreshableWorker.GetType().Name;

                        _logger.Information($"Running {nameof(Refresh)} on {workerName}");

                        // Calls the worker directly. _opsLock is already held here, so going
                        // through SafeRun would wait on it forever.
                        var opSuccessOngingleWorker = await refreshableWorker.RefreshCustomerSettings().ConfigureAwait(false);

                        if (opSuccessOngingleWorker)
                            _logger.Information($"Completed {nameof(Refresh)} on {workerName}");
                        else
                            _logger.Information($"Failed to run {nameof(Refresh)} on {workerName}");

                        opSuccess &= opSuccessOngingleWorker;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to run {nameof(RefreshAll)} operation on all IPausableWorker");
                opSuccess = false;
            }
            finally
            {
                _opsLock.Release();
            }

            return opSuccess;
        }
        
        public AggregatedWorkerState GlobalState
        {
            get => _globalState;
            // ReactiveUI raises the change notification only when the value differs. The setter is
            // private, so only this class changes the summary.
            private set => this.RaiseAndSetIfChanged(ref _globalState, value);
        }

        //Healthcheck
        private async Task HealthCheck(INetworkDetector networkDetector, IServiceDetector serviceDetector)
        {
            // Repairs drift between the recorded states and reality. The steps run in a fixed
            // order, and each step takes _opsLock on its own.
            _logger.Debug($"[Workers][Health-Check] Started");
            var sw = Stopwatch.StartNew();

            // Resumes workers left paused for a source that is available again. This runs before
            // the re-pause checks below, which would otherwise find them already paused.
            if (networkDetector.IsAvailable)
                await HealthCheckSystemPausedWorkers(PauseSource.NetworkPaused).ConfigureAwait(false);

            if (serviceDetector.IsAvailable)
                await HealthCheckSystemPausedWorkers(PauseSource.ServicePaused).ConfigureAwait(false);

            // Restarts anything left ForceStopped, for example after a failed crash restart.
            await HealthCheckForceStoppedWorkers().ConfigureAwait(false);

            if (!networkDetector.IsAvailable)
            {
                // Pauses again when any pausable worker is not paused, or is paused without the
                // NetworkPaused flag. PauseAll only adds the flag to workers that are already
                // paused.
                if (AnyWorkerState(ws => ws is IPausableWorkerState pws && (pws.State != AggregatedWorkerState.Paused || !pws.PauseSource.HasFlag(PauseSource.NetworkPaused))))
                {
                    var opSuccess = await PauseAll(PauseSource.NetworkPaused).ConfigureAwait(false);
                    if (opSuccess)
                        _logger.Information("[Workers][HealthCheck] Fixed Workers that were not NetworkPaused");
                }
            }

            if (!serviceDetector.IsAvailable)
            {
                if (AnyWorkerState(ws => ws is IPausableWorkerState pws && (pws.State != AggregatedWorkerState.Paused || !pws.PauseSource.HasFlag(PauseSource.ServicePaused))))
                {
                    var opSuccess = await PauseAll(PauseSource.ServicePaused).ConfigureAwait(false);
                    if (opSuccess)
                        _logger.Information("[Workers][HealthCheck] Fixed Workers that were not ServicePaused");
                }
            }

            // Runs last so that the summary reflects the states these repairs have produced.
            HealthCheckGlobalState();

            _logger.Debug($"[Health-Check] finished | Time Taken: {sw.ElapsedMilliseconds} milliseconds");
        }

        private void HealthCheckGlobalState()
        {
            // Returns false when there is no pausable state at all. This keeps an empty or
            // non-pausable set from being reported as Paused.
            bool allWorkersPaused(IEnumerable<IWorkerState> states)
            {
                var anyPausable = false;
                foreach (var workerState in states)
                {
                    if (workerState is IPausableWorkerState pausableState)
                    {
                        if (pausableState.State != AggregatedWorkerState.Paused)
                            return false;

                        anyPausable = true;
                    }
                }
                return anyPausable;
            }

            lock (_statesLock)
            {
                //NOTE: Fix The GlobalState, based on the Running State of the Workers
                var states = WorkerStates;

                // Checks are ordered Paused, Running, then Stopped. For example, one Running
                // worker and one Paused pausable worker gives Running.
                if (allWorkersPaused(states))
                {
                    GlobalState = AggregatedWorkerState.Paused;
                }
                else if (states.Any(ws => ws.State == AggregatedWorkerState.Running))
                {
                    GlobalState = AggregatedWorkerState.Running;
                }
                else
                {
                    // Leaves GlobalState unchanged when the states are mixed. For example, one
                    // Transitioning entry and no Running ones changes nothing, while an empty
                    // collection yields Stopped.
                    if (!states.All(ws => ws.State.HasFlag(AggregatedWorkerState.Stopped)))
                        return;

                    GlobalState = AggregatedWorkerState.Stopped;
                }
            }
        }

        /// <summary>
        /// Resumes workers that are exactly Paused and carry the given source, once that source is
        /// reported available again.
        /// </summary>
        private async Task HealthCheckSystemPausedWorkers(PauseSource badPauseSource)
        {
            IEnumerable<IPausableWorkerState> badPausableWorkerStates;

            lock (_statesLock)
            {
                // Requires an exact Paused value, so workers in other states are left alone.
                badPausableWorkerStates = WorkerStates.OfType<PausableWorkerState>()
                    .Where(pws => pws.State == AggregatedWorkerState.Paused && pws.PauseSource.HasFlag(badPauseSource));
            }

            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);

                var countBadSystemPauseWorkers = 0;

                foreach (var badPausableWorkerState in badPausableWorkerStates)
                {
                    if (badPausableWorkerState.Worker is IPausableWorker pausableWorker)
                    {
                        var fallbackState = badPausableWorkerState.State;
                        badPausableWorkerState.Refresh(AggregatedWorkerState.Transitioning, badPausableWorkerState.PauseSource);

                        // Resume is called directly because _opsLock is held here; SafeRun would
                        // wait on it.
                        var opSuccess = await pausableWorker.Resume().ConfigureAwait(false);

                        if (opSuccess)
                        {
                            //This resets the PauseSource because all pause sources are wrong since it was running. We just want to stop the automatic guard from Pausing it again.
                            badPausableWorkerState.Refresh(AggregatedWorkerState.Running, PauseSource.None);
                            countBadSystemPauseWorkers++;
                        }
                        else
                        {
                            // A failed resume keeps the worker paused with its sources, leaving it
                            // for the next health check.
                            badPausableWorkerState.Refresh(fallbackState, badPausableWorkerState.PauseSource);
                        }
                    }
                }

                if (countBadSystemPauseWorkers > 0)
                    _logger.Information($"[Workers][HealthCheck] Fixed {countBadSystemPauseWorkers} Workers wrongly in {badPauseSource} State");
            }
            catch (Exception ex)
            {
                //Left empty as the guards are more for optimization and do not replace the main functionality. Better to just log nothing when the guard breaks.
            }
            finally
            {
                _opsLock.Release();
            }
        }

        //NOTE: Just for completeness. This works in the best case. This is a OPS issue. There is no good way to fix it except by force USER/SERVICE PAUSE ALL when the state is wrongly recorded as Running.
        private async Task HealthCheckForceStoppedWorkers()
        {
            IEnumerable<IWorkerState> badStoppedWorkerStates;

            lock (_statesLock)
            {
                // Selects only entries whose state is exactly ForceStopped.
                badStoppedWorkerStates = WorkerStates.Where(x => x.State == AggregatedWorkerState.ForceStopped);
            }

            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);

                var countForceStoppedWorker = 0;
                foreach (var badWorkerState in badStoppedWorkerStates)
                {
                    var fallbackState = badWorkerState.State;
                    badWorkerState.Refresh(AggregatedWorkerState.Transitioning);

                    // Starts the worker directly rather than through AddAndStart, so the existing
                    // state entry is kept and updated in place.
                    var opSuccess = await badWorkerState.Worker.Start().ConfigureAwait(false);

                    if (opSuccess)
                    {
                        badWorkerState.Refresh(AggregatedWorkerState.Running);
                        countForceStoppedWorker++;
                    }
                    else
                    {
                        //NOTE: Don't wake to prevent any further errors
                        badWorkerState.Refresh(fallbackState);
                    }
                }

                if (countForceStoppedWorker > 0)
                    _logger.Information($"[Workers][HealthCheck] Fixed {countForceStoppedWorker} Workers wrongly in ForceStopped State");
            }
            catch (Exception ex)
            {
                //Left empty as the guards are more for optimization and do not replace the main functionality. Better to just log nothing when the guard breaks.
            }
            finally
            {
                _opsLock.Release();
            }
        }

        //Utils
        private TWorker GetWorker<TWorker>() where TWorker : class
        {
            // Tries the registered states first and falls back to the Locator. The method throws
            // rather than returning null.
            TWorker worker = default(TWorker);

            var workerType = typeof(TWorker);

            try
            {
                lock (_statesLock)
                {
                    worker = WorkerStates.SingleOrDefault(x => x.GetType() == workerType)?.Worker as TWorker;
                }

                //Get From Locator
                if (worker == null)
                {
                    // Resolves by the runtime type of TWorker through the Locator.
                    worker = Locator.Current.GetService(workerType) as TWorker;
                }
            }
            catch (ComponentNotRegisteredException ex)
            {
                //Do Nothing, Cross platform difference
            }

            if (worker == null)
            {
                // Thrown whenever neither source yields an instance. The message names the
                // requested type.
                throw new NotImplementedException($"Failed to get {workerType}. Check if Component is registered with AutoFac");
            }

            return worker;
        }

        /// <summary>
        /// Runs one worker call under _opsLock and logs its result. Callers must not already hold
        /// the semaphore.
        /// </summary>
        private async Task<bool> SafeRun(Func<Task<bool>> task, string componentName, string operationName)
        {
            try
            {
                await _opsLock.WaitAsync().ConfigureAwait(false);

                var opSuccess = await task().ConfigureAwait(false);

                if (opSuccess)
                    _logger.Information($"Completed {operationName} on {componentName}");
                else
                    _logger.Error($"Failed to run {operationName} on {componentName}");

                return opSuccess;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to run {operationName} on {componentName}");
                // Rethrows after logging, so callers decide what to do with the exception; Pause,
                // Resume and Refresh pass it to the worker.
                throw;
            }
            finally
            {
                _opsLock.Release();
            }
        }

        /// <summary>
        /// Evaluates the predicate while holding _statesLock. The predicate must therefore not take
        /// either lock.
        /// </summary>
        private bool AnyWorkerState(Func<IWorkerState, bool> withPredicate)
        {
            lock (_statesLock)
            {
                return WorkerStates.Any(withPredicate);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the event subscriptions first, so no handler starts a new operation while
                // the rest is torn down.
                _eventsSubscription?.Dispose();

                //NOTE: Don't dispose Workers, Locator handles disposal
                WorkerStates?.Clear();

                // Releases once before disposing the semaphore.
                _opsLock?.Release();
                _opsLock?.Dispose();
            }

            base.Dispose(disposing);
        }

        //Events
        private IDisposable WireEvents(INetworkDetector networkDetector,
            IServiceDetector serviceDetector,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            Mutable<ICustomerSettings> customerSettings,
            TickTockTimer timer,
            ISchedulers schedulers)
        {
            // Collects each event subscription so one Dispose ends them all. The timer runs
            // HealthCheck on the thread pool every WorkerManagerCleanupTimeInSeconds, and any
            // fault is observed rather than left unhandled.
            var scope = new CompositeDisposable();

            //NOTE: Cleanup and Add worker subscription
            timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.WorkerManagerCleanupTimeInSeconds), _ => Task.Run(() => HealthCheck(networkDetector, serviceDetector).ObserveFaults()));

            // DistinctUntilChanged passes only changes in availability. For example, true, true,
            // false triggers two handler calls, not three.
            networkDetector
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Select(e => e.IsAvailable)
                .DistinctUntilChanged()
                .Subscribe(OnNetworkStateChanged)
                .WithScope(scope);

            // Service events are not deduplicated, so every event triggers a resume or pause pass.
            serviceDetector
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(OnServiceStateChanged)
                .WithScope(scope);

            // Subscribes to settings changes only once settings exist. That subscription is added
            // to the same scope, so it is disposed together with the rest.
            cloudDriveEvents
                .OfType<CustomerSettingsAvailableEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => scope.Add(SubscribeToCustomerSettings(schedulers, customerSettings)))
                .WithScope(scope);

            //Restart the sync workers on cold boot
            cloudDriveEvents
                .OfType<FileColdBootCompletedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(async _ =>
                {
                    // Each check is made under the lock, but AddAndStart runs outside it. An await
                    // cannot appear inside a lock block, and AddAndStart takes both locks itself.
                    var opSucess = false;
                    lock (_statesLock)
                    {
                        //Check if SyncWorker is started
                        opSucess = WorkerStates.Any(x => x.Worker.GetType() == typeof(SyncWorker));
                    }
                    // Starts a sync worker only when no state for its type exists. Workers already
                    // registered in any state are left untouched.
                    if (!opSucess)
                        await AddAndStart<SyncWorker>().ConfigureAwait(false);

                    lock (_statesLock)
                    {
                        //Check if SyncWatcherWorker is started
                        opSucess = WorkerStates.Any(x => x.Worker.GetType() == typeof(SyncWatcherWorker));
                    }
                    if (!opSucess)
                        await AddAndStart<SyncWatcherWorker>().ConfigureAwait(false);

                    lock (_statesLock)
                    {
                        //Check if SyncReconciliationWorker is started
                        opSucess = WorkerStates.Any(x => x.Worker.GetType() == typeof(SyncReconciliationWorker));
                    }
                    if (!opSucess)
                        await AddAndStart<SyncReconciliationWorker>().ConfigureAwait(false);
                })
                .WithScope(scope);

            // Restart BackupUploaderWorker after BackupMetadataCloudArchiver runs
            cloudDriveEvents
                .OfType<CloudDriveGetChangesStartCompletedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(async _ =>
                {
                    // Restarts the uploader only when a state for it exists. AddAndStart then
                    // replaces that entry with a fresh one.
                    bool isStarted;
                    lock (_statesLock)
                    {
                        // Check if BackupUploaderWorker is registered as a started worker
                        isStarted = WorkerStates.Any(x => x.Worker.GetType() == typeof(BackupUploaderWorker));
                    }
                    // Only start BackupUploaderWorker if it already exists - no point in starting uploads we don't need
                    if (isStarted)
                        await AddAndStart<BackupUploaderWorker>().ConfigureAwait(false);
                })
                .WithScope(scope);

            return scope;
        }

        /// <summary>
        /// Runs from the Rx subscription as async void. PauseAll and ResumeAll catch their own
        /// errors, so failures surface as a false result.
        /// </summary>
        private async void OnNetworkStateChanged(bool isAvailable)
        {
            // ResumeAll and PauseAll capture the Transitioning value set here as their own
            // fallback. The else branch restores the value from before the event instead.
            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;

            // On success this overrides the summary that ResumeAll computed, setting it to
            // Running.
            if (isAvailable && await ResumeAll(PauseSource.NetworkPaused).ConfigureAwait(false))
                GlobalState = AggregatedWorkerState.Running;
            else if (!isAvailable && await PauseAll(PauseSource.NetworkPaused).ConfigureAwait(false))
                GlobalState = AggregatedWorkerState.Paused;
            else
                GlobalState = fallbackState;
        }

        /// <summary>
        /// Mirrors the network handler, using ServicePaused as the pause source and filter.
        /// </summary>
        private async void OnServiceStateChanged(ServiceAvailabilityEventArgs eventArgs)
        {
            var fallbackState = GlobalState;
            GlobalState = AggregatedWorkerState.Transitioning;

            if (eventArgs.IsAvailable && await ResumeAll(PauseSource.ServicePaused).ConfigureAwait(false))
                GlobalState = AggregatedWorkerState.Running;
            else if (!eventArgs.IsAvailable && await PauseAll(PauseSource.ServicePaused).ConfigureAwait(false))
                GlobalState = AggregatedWorkerState.Paused;
            else
                GlobalState = fallbackState;
        }

        /// <summary>
        /// Returns null when no settings are available yet. Otherwise every settings change
        /// triggers RefreshAll on the thread pool.
        /// </summary>
        private IDisposable SubscribeToCustomerSettings(ISchedulers schedulers, Mutable<ICustomerSettings> customerSettings)
        {
            var settings = customerSettings.TryInvoke();

            return settings?.Changed.ObserveOn(schedulers.TaskpoolScheduler)
                                    .Subscribe(_ =>
                                    {
                                        //NOTE: Inform workers to refresh their internal system
                                        Task.Run(RefreshAll).ObserveFaults();
                                    });
        }
    }
}
