using System;
using System.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using AppKit;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure
{
    public class AppShutdown : IAppShutdown
    {
        private readonly LateBound<IWorkersStateMachine> _workers;
        private readonly ILogger _logger;

        public AppShutdown([NotNull] LateBound<IWorkersStateMachine> workers, [NotNull] ILogger logger)
        {
            _workers = workers ?? throw new ArgumentNullException(nameof(workers));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Ends the app through the application's terminate path, which accepts it because
        /// ShuttingDown is set.
        /// </summary>
        public void Quit()
        {
            _logger.Information("Quitting the app");
            App.ShuttingDown = true;
            var application = NSApplication.SharedApplication;
            application.BeginInvokeOnMainThread(() => application.Terminate(application));
        }

        /// <summary>
        /// Ends the process at once, without the terminate path.
        /// </summary>
        public void Kill()
        {
            _logger.Warning("Killing the app");
            App.ShuttingDown = true;
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Stops all workers before the computer sleeps; the process stays, and the wake
        /// notification restarts the app.
        /// </summary>
        public void Sleep()
        {
            _logger.Information("Stopping workers for sleep");
            _workers()?.StopAll().ContinueWith(t => _logger.Information("Workers stopped for sleep: {Result}", t.IsCompletedSuccessfully && t.Result));
        }
    }
}
