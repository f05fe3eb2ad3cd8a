/*
 * Builds ObservableHardwareChangeWatcher instances from a drive service and logger that are held
 * once and reused for every watcher. Each watcher registers its own mount and unmount observers as
 * soon as it is constructed. The concrete watcher is IDisposable, and disposing it unregisters
 * those observers.
 */
using System;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class ObservableHardwareChangeWatcherFactory : IObservableHardwareChangeWatcherFactory
    {
        readonly IExternalDriveService _driveService;
        readonly ILogger _logger;

        public ObservableHardwareChangeWatcherFactory(IExternalDriveService driveService, ILogger logger)
        {
            if (driveService == null)
            {
                throw new ArgumentNullException(nameof(driveService), "[NullGuard] driveService is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }

            _driveService = driveService;
            _logger = logger;
        }

        /// <summary>
        /// No instance is cached. Two calls yield two independent watchers, each with its own
        /// NSWorkspace registrations and subjects.
        /// </summary>
        public IObservableHardwareChangeWatcher CreateWatcher() => new ObservableHardwareChangeWatcher(_driveService, _logger)
            ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FileSystem.IObservableHardwareChangeWatcher Amazon.CloudDrive.Services.FileSystem.ObservableHardwareChangeWatcherFactory::CreateWatcher()' is null.");
    }
}
