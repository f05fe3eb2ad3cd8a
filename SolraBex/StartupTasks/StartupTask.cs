/*
 * Base class for startup tasks that wraps the checks and work of derived classes with logging and
 * crash reporting. ShouldRun and Run validate the context and call the protected InternalShouldRun
 * or InternalRun. Each then attaches a continuation that logs skips, timing and failures, and
 * passes any failure on to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class StartupTask : ReactiveLiteObject, IStartupTask
    {
        /// <summary>
        /// Name of the derived class
        /// </summary>
        public virtual string Name => GetType().Name;

        public Task<bool> ShouldRun(StartupContext args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            // Reading t.Result on a faulted task rethrows as AggregateException, so a failing
            // check is written to the crash log and the returned task still faults.
            return InternalShouldRun(args).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    App.WriteCrashLog(HealthMetrics.Crash.App, t.Exception);
                }
                else if (!t.Result)
                {
                    App.Logger.Information("{0} Skipped", Name);
                }

                return t.Result;
            }) ?? throw new InvalidOperationException();
        }

        public virtual Task Run(StartupContext args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            App.Logger.Information("{0} Started", Name);
            var sw = Stopwatch.StartNew();

            // The continuation logs the failure and then rethrows it, so the returned task still
            // faults when InternalRun does.
            return InternalRun(args).ContinueWith(t =>
            {
                sw.Stop();
                // Logged whether InternalRun succeeded or failed, so the elapsed time also covers
                // failing runs.
                App.Logger.Information("{0} Ended: {1} Elapsed", Name, sw.Elapsed);

                if (t.Exception != null)
                {
                    App.WriteCrashLog(HealthMetrics.Crash.App, t.Exception);
                    // GetResult rethrows the inner exception unwrapped, unlike reading Result.
                    t.GetAwaiter().GetResult();
                }
            }) ?? throw new InvalidOperationException();
        }

        protected abstract Task InternalRun(StartupContext args);

        [System.Diagnostics.Contracts.Pure]
        [NotNull]
        protected virtual Task<bool> InternalShouldRun(StartupContext args)
        {
            // The default passes only the concrete type, not the context, to
            // StartupExtensions.ShouldRunAtStartup.
            return Task.FromResult(StartupExtensions.ShouldRunAtStartup(GetType()));
        }
    }
}
