/*
 * Base for workers whose work is one long-running async loop. Start launches the subclass RunLoop
 * on the thread pool inside an outer loop that calls it again until cancelled. It also starts a
 * watchdog that relaunches the loop every WorkerRunLoopCheckInSeconds if its task has ended. Stop
 * disposes the watchdog, cancels the token and waits for the task.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Workers
{
    public abstract class RunLoopWorker : IWorker
    {
        private readonly object _taskLock = new object();
        /// <summary>
        /// Token source of the current loop. It is replaced with Interlocked.Exchange on each
        /// launch and set to null by Stop.
        /// </summary>
        private CancellationTokenSource _shouldRunCts;
        /// <summary>
        /// This holds the continuation task, not the loop itself, and it is cleared when the loop
        /// ends, so null or completed means not running. Guarded by _taskLock.
        /// </summary>
        private Task _task;
        private IDisposable _unsubscribeTimer;

        public abstract HealthMetrics.WorkerCrash WorkerCrashMetric { get; }
        public abstract HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric { get; }
        public abstract Action<Exception> UnhandledException { get; set; }

        protected IAppSettings AppSettings { get; }

        protected ILogger Logger { get; }

        protected TickTockTimer Timer { get; }

        protected RunLoopWorker([NotNull] IAppSettings appSettings, [NotNull] TickTockTimer timer, [NotNull] ILogger logger)
        {
            AppSettings = appSettings;
            Timer = timer;
            Logger = logger;
        }

        public virtual Task<bool> Start()
        {
            return StartRunLoop();
        }

        protected async Task<bool> ResetRunLoop([CanBeNull] Exception exc = null)
        {
            if (exc != null)
            {
                Logger.Error(exc, "resetting the RunLoop because of an error.");
            }
            else
            {
                Logger.Information("resetting the RunLoop");
            }

            var stopped = await StopRunLoop().ConfigureAwait(false);
            // StopRunLoop returns true unless it throws, so a reset restarts the loop once the old
            // task has finished.
            return stopped && await StartRunLoop().ConfigureAwait(false);
        }

        protected Task<bool> StartRunLoop()
        {
            MakeSureRunLoopRunning();

            _unsubscribeTimer = Timer.TickEvery(() => TimeSpan.FromSeconds(AppSettings.WorkerRunLoopCheckInSeconds),
                                                VerifyRunLoopIsRunning,
                                                UnhandledException);

            return Task.FromResult(true);
        }

        public virtual Task<bool> Stop()
        {
            return StopRunLoop();
        }

        protected async Task<bool> StopRunLoop()
        {
            _unsubscribeTimer?.Dispose();

            // Taking the source out first means a later launch finds no old source to cancel. The
            // finally disposes it even if awaiting the task throws.
            var taskTokenSource = Interlocked.Exchange(ref _shouldRunCts, null);
            try
            {
                taskTokenSource?.Cancel();

                Task runLoopTask;
                lock (_taskLock)
                {
                    runLoopTask = _task;
                }

                if (runLoopTask != null)
                {
                    // The task is read under the lock but awaited after release, because the
                    // continuation must take _taskLock to clear _task.
                    await runLoopTask.ConfigureAwait(false);
                }
            }
            finally
            {
                taskTokenSource?.Dispose();
            }

            return true;
        }

        public bool RunLoopIsRunning
        {
            get
            {
                lock (_taskLock)
                {
                    return _task != null && !_task.IsCompleted;
                }
            }
        }

        [ExcludeFromCodeCoverage]
        void VerifyRunLoopIsRunning(DateTimeOffset tick)
        {
            // Monitor locks are reentrant, so nested acquisitions here work. Holding the lock
            // across both calls keeps the check and the launch together.
            lock (_taskLock)
            {
                if (!RunLoopIsRunning)
                {
                    MakeSureRunLoopRunning();
                }
            }
        }

        void MakeSureRunLoopRunning()
        {
            lock (_taskLock)
            {
                if (_task != null && !_task.IsCompleted)
                {
                    Logger.Debug($"RunLoop already running");
                    return;
                }

                var newToken = new CancellationTokenSource();
                var oldToken = Interlocked.Exchange(ref _shouldRunCts, newToken);
                // The previous source is cancelled and disposed so that any loop still tied to it
                // stops.
                oldToken?.Cancel();
                oldToken?.Dispose();

                _task = Task.Run(() => RunLoop(newToken))
                            .ContinueWith(t =>
                            {
                                if (t.Exception != null)
                                {
                                    // A loop that faults outside cancellation ends here. Clearing
                                    // _task lets the watchdog relaunch it on its next tick.
                                    UnhandledException(t.Exception);
                                }

                                lock (_taskLock)
                                {
                                    _task = null;
                                }
                            }, TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        private async Task RunLoop(CancellationTokenSource shouldRun)
        {
            while (!shouldRun.IsCancellationRequested)
            {
                try
                {
                    // Exceptions thrown while not cancelled escape and fault the task. Those
                    // thrown during cancellation are logged, and the loop condition then ends the
                    // loop.
                    await RunLoop(shouldRun.Token).ConfigureAwait(false);
                }
                catch (Exception exc) when (shouldRun.IsCancellationRequested)
                {
                    Logger.Error(exc, "failed while shouldRun had requested a cancellation.");
                }
            }
        }

        protected abstract Task RunLoop(CancellationToken cancellationToken);
    }
}
