/*
 * Runs at every startup and reconciles the stored app mode with the state of the sync folder on
 * disk. It returns at once when the customer's sync database file is absent. When the folder
 * resolves and passes its existence-and-validity check, it marks the startup context so later
 * tasks can see the folder is usable, and it adds the Sync flag if no mode is set. When the folder
 * is gone while sync is on, it warns the user and turns sync off.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.All, Frequency = RunFrequency.Always)]
    public class EnsureSyncFolderIsValidTask : StartupTask
    {
        private readonly IAppInfo _appInfo;
        private readonly ICustomerInfo _customerInfo;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Resolved in InternalRun through TryInvoke, and the result is handled as possibly null.
        /// </summary>
        private readonly Mutable<IAppSyncFolder> _syncFolder;
        private readonly IDialogService _dialogService;
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppModeHandler _appModeHandler;

        public EnsureSyncFolderIsValidTask(
            IAppInfo appInfo,
            ICustomerInfo customerInfo,
            IFileSystem fileSystem,
            Mutable<IAppSyncFolder> syncFolder,
            IDialogService dialogService,
            ICustomerSettings customerSettings,
            IAppModeHandler appModeHandler)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (customerInfo == null) throw new ArgumentNullException(nameof(customerInfo));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (syncFolder == null) throw new ArgumentNullException(nameof(syncFolder));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (appModeHandler == null) throw new ArgumentNullException(nameof(appModeHandler));

            _customerInfo = customerInfo;
            _appInfo = appInfo;
            _fileSystem = fileSystem;
            _syncFolder = syncFolder;
            _dialogService = dialogService;
            _customerSettings = customerSettings;
            _appModeHandler = appModeHandler;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            // The database file name is customer-specific, so the existence check below looks only
            // at this customer's file.
            var databasePath =
                Path.Combine(_appInfo.DatabaseStoragePath, _customerInfo.GetCustomerDatabaseFileName("sync.db"));

            // if sync.db does not exist, this is a fresh installation. return
            if (!_fileSystem.Exists(databasePath))
            {
                return;
            }

            // if sync folder no longer exits, revert to backup mode
            var syncFolder = _syncFolder.TryInvoke();
            // With a null folder the left side is null, which is not true, and the else branch
            // also needs a non-null folder, so a null folder changes nothing.
            if (syncFolder?.ExistsAndValid() == true)
            {
                args.SyncFolderExistsAndIsValid = true;
                
                // if the app mode is unexpectedly Desktop, then set it to Sync
                if (_customerSettings.AppMode == AppMode.None)
                {
                    // Inside this branch the mode is None, so the Sync flag is OR-ed into an empty
                    // value.
                    _customerSettings.AppMode = _customerSettings.AppMode | AppMode.Sync;
                }
            }
            else if (syncFolder != null && !syncFolder.Exists() && _appModeHandler.IsSyncModeOn)
            {
                // only display the dialog when sync is turned on since the setting should be restored next time if decided to turn afterwards
                await _dialogService.ShowWarning(Strings.clouddrive_desktop_syncfolder_changetitle,
                       Strings.clouddrive_desktop_syncfolder_changedetail).ConfigureAwait(false);
                // Runs only after the user has dismissed the awaited warning; a folder that exists
                // but fails validation reaches neither branch and is left as is.
                _appModeHandler.DisableSync();
            }
        }
    }
}
