/*
 * Rescans when sync settings change. It requests a cloud scan and then a local scan of the sync
 * folder, including subfolders. Nothing is requested while the app is cold booting, because
 * startup already triggers scans. The event's content is not read, so every change leads to the
 * same two requests.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class SyncSettingsChangedEventHandler : CloudDriveEventHandler<SyncSettingsChangedEvent>
    {
        /// <summary>
        /// Only IsColdBooting is read from this status object.
        /// </summary>
        private readonly IAppStatus _appStatus;
        private readonly IAppSyncFolder _appSyncFolder;
        private readonly IFolderScannerService _folderScannerService;
        private readonly ICloudDriveScannerService _cloudDriveScanner;

        public SyncSettingsChangedEventHandler(
            IAppStatus appStatus,
            IAppSyncFolder appSyncFolder,
            IFolderScannerService folderScannerService,
            ICloudDriveScannerService cloudDriveScanner)
        {
            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus));
            }

            if (appSyncFolder == null)
            {
                throw new ArgumentNullException(nameof(appSyncFolder));
            }

            if (folderScannerService == null)
            {
                throw new ArgumentNullException(nameof(folderScannerService));
            }

            if (cloudDriveScanner == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveScanner));
            }

            _appStatus = appStatus;
            _appSyncFolder = appSyncFolder;
            _folderScannerService = folderScannerService;
            _cloudDriveScanner = cloudDriveScanner;
        }

        public override void OnNext(SyncSettingsChangedEvent value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // A change that arrives during cold boot is dropped, not deferred, and the startup
            // scan is relied on to cover it.
            if (_appStatus.IsColdBooting)
            {
                // do not process the event if app is starting because it will already trigger a scan (by the one triggered by sync folder selection related events)
                // no need to double scan in this case
                return;
            }

            // sync setting only affects local scan & ignore health check result
            _cloudDriveScanner.RequestScan(true, false);

            // The scan root is read from the sync folder when the event arrives, so the request
            // uses whatever path is current at that moment.
            _folderScannerService.RequestScan(new FolderScanRequest(_appSyncFolder.Path)
            {
                FindChanges = true,
                ScanSubFolders = true,
                IgnoredFileHealthCheck = true
            });
        }
    }
}
