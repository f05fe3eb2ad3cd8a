/*
 * Turns sync mode on and off using the Sync bit of the AppMode flags held in customer settings.
 * Enabling deletes the sync database when one can be obtained, then restarts the app with a
 * command-line argument that names sync mode; it does not set the flag itself. Disabling clears
 * the flag in place, removes the shortcut and the favorites entry, and reruns the startup tasks in
 * the background for workers tied to sync mode, but only if they have already run once. Both
 * directions first check IsSyncModeOn, so a repeated call does nothing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.Helpers
{
    public class AppModeHandler : IAppModeHandler
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppRestart _appRestart;
        private readonly IFileSystem _fileSystem;
        private readonly Mutable<IFilesSyncDatabase> _filesSyncDatabase;
        private readonly IAppSyncFolder _appSyncFolder;

        public AppModeHandler(
            ICustomerSettings customerSettings, 
            IAppRestart appRestart, 
            IFileSystem fileSystem,
            Mutable<IFilesSyncDatabase> filesSyncDatabase,
            IAppSyncFolder appSyncFolder)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _appRestart = appRestart ?? throw new ArgumentNullException(nameof(appRestart));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _appSyncFolder = appSyncFolder ?? throw new ArgumentNullException(nameof(appSyncFolder));
        }

        /// <summary>
        /// Enables Sync mode and restarts app.
        /// </summary>
        public void EnableSync()
        {
            if (IsSyncModeOn)
            {
                return;
            }

            // When no database instance is returned, the delete is skipped and the restart below
            // still happens.
            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase != null)
            {
                var sw = Stopwatch.StartNew();
                // The cast requires the concrete database to derive from BaseDatabase; any other
                // type throws InvalidCastException before the restart is reached.
                BaseDatabase.DeleteDatabase((BaseDatabase)filesSyncDatabase);
                sw.Stop();
                var elapsedMilliseconds = sw.ElapsedMilliseconds;
                App.Logger.Debug($"Time taken to delete sync db during enable/re-enable sync- {elapsedMilliseconds} ms");
            }

            _appRestart.Restart($"--enable={AppMode.Sync}");
        }

        /// <summary>
        /// Disables Sync mode.
        /// </summary>
        public void DisableSync()
        {
            if (!IsSyncModeOn)
            {
                return;
            }

            // This predicate is passed to RunAgain. It selects a worker only if its first
            // RunContextAttribute, inherited ones included, has a Mode exactly equal to Sync. A
            // worker with no attribute gets null from FirstOrDefault and so is not selected.
            // Because the test is equality and not HasFlag, a mode of Sync combined with another
            // flag is also not selected.
            bool GetWorkersToStop(IWorker worker)
            {
                var attributes = worker.GetType()
                    .GetCustomAttributes(typeof(RunContextAttribute), true);

                if (attributes == null)
                {
                    return false;
                }

                var attribute = attributes.Cast<RunContextAttribute>();
                var appMode = attribute?.FirstOrDefault()?.Mode;
                return appMode == AppMode.Sync;
            }

            // Only the Sync bit is cleared and every other mode flag is kept, so a value of Sync
            // plus one other flag becomes just that other flag.
            _customerSettings.AppMode &= ~AppMode.Sync;
            _fileSystem.DeleteShortcut("Amazon Drive");
            _appSyncFolder.RemoveSyncFolderFromFavorites();
            // Before the startup tasks have run once, the method stops here, after the settings,
            // shortcut and favorites changes.
            if (!StartupTaskManager.HasRun)
            {
                return;
            }
            // The rerun is started in the background and not awaited, so DisableSync returns
            // before the selected workers are handled.
            StartupTaskManager.RunAgain(GetWorkersToStop).InBackground();
        }

        public bool IsSyncModeOn => _customerSettings.AppMode.HasFlag(AppMode.Sync);
    }
}
