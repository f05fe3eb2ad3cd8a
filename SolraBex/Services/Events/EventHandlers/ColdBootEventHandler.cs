/*
 * Prepares local sync after the start of the changes fetch completes. When the customer's app mode
 * includes sync, it waits out any folder cold boot, creates the sync folder on disk, and then
 * cold-boots the files table from the cloud database. OnNext hands this work to a background task,
 * and any failure along the way turns sync off.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <inheritdoc cref="IEventHandler{T}" />
    /// <summary>
    /// Event handler invoked when the application finished its cold boot.
    /// </summary>
    public class ColdBootEventHandler : CloudDriveEventHandler<CloudDriveGetChangesStartCompletedEvent>
    {
        [NotNull]
        private readonly ICustomerSettings _customerSettings;

        [NotNull]
        private readonly IFolderColdBootInfo _folderColdBootInfo;

        [NotNull]
        private readonly IFilesSyncDatabase _syncDb;

        [NotNull]
        private readonly ICloudDriveDatabase _cloudDb;

        [NotNull]
        private readonly IAppModeHandler _appModeHandler;

        /// <summary>
        /// Resolved through Invoke only when Run executes, not in the constructor.
        /// </summary>
        [NotNull]
        private readonly LateBound<IAppSyncFolder> _syncFolder;

        public ColdBootEventHandler(
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] IFolderColdBootInfo folderColdBootInfo,
            [NotNull] IFilesSyncDatabase syncDb,
            [NotNull] ICloudDriveDatabase cloudDb,
            [NotNull] IAppModeHandler appModeHandler,
            [NotNull] LateBound<IAppSyncFolder> syncFolder)
        {
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (folderColdBootInfo == null) throw new ArgumentNullException(nameof(folderColdBootInfo));
            if (syncDb == null) throw new ArgumentNullException(nameof(syncDb));
            if (cloudDb == null) throw new ArgumentNullException(nameof(cloudDb));
            if (appModeHandler == null) throw new ArgumentNullException(nameof(appModeHandler));
            if (syncFolder == null) throw new ArgumentNullException(nameof(syncFolder));
            _customerSettings = customerSettings;
            _folderColdBootInfo = folderColdBootInfo;
            _syncDb = syncDb;
            _cloudDb = cloudDb;
            _appModeHandler = appModeHandler;
            _syncFolder = syncFolder;
        }

        /// <inheritdoc />
        public override void OnNext([NotNull] CloudDriveGetChangesStartCompletedEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Unsubscribe is called before Run is started, so it does not wait on the sync folder
            // work.
            Unsubscribe();
            // Run is started without being awaited, so OnNext returns immediately while the folder
            // and table work carries on.
            Run().InBackground();
        }

        private async Task Run()
        {
            // HasFlag is true only when every bit of AppMode.Sync is set; otherwise Run does
            // nothing.
            if (_customerSettings.AppMode.HasFlag(AppMode.Sync))
            {
                // If this event is triggered before full sync, wait for the folder cold boot to finish
                if (_folderColdBootInfo.IsColdBooting)
                {
                    // Awaiting here makes the sync folder and files table work happen after the
                    // folder cold boot has finished.
                    await _folderColdBootInfo.ColdBootingFinished.ConfigureAwait(false);
                }

                try
                {
                    var syncFolder = _syncFolder.Invoke();
                    await syncFolder.Create(syncFolder.Path).ConfigureAwait(false);

                    // This runs only if Create completed without throwing, because an exception
                    // jumps straight to the catch.
                    _syncDb.ColdBootFilesTable(_cloudDb);
                }
                catch (Exception e)
                {
                    App.Logger.Error(e, "Failed to create the sync folder");
                    // An exception from either the folder creation or the files table cold boot
                    // ends up here, and sync is switched off through the app mode handler.
                    _appModeHandler.DisableSync();
                }
            }
        }
    }
}
