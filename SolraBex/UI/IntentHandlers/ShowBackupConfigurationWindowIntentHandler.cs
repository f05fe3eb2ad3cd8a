/*
 * Prepares the parameters for the backup configuration window according to the requested mode and
 * then queues the window to be shown. In Create mode the user picks a local folder, and that
 * folder must pass the schedule folder check. Defaults for content filter, interval and
 * deduplication then come from customer settings, and the external drive service decides whether
 * the path is external. Edit only records a metric, and AutoConnect fills in the same defaults for
 * a backup item that already exists. Any early return in Create skips the queue entirely, so no
 * window opens.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using System.Linq;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public sealed class ShowBackupConfigurationWindowIntentHandler : AsyncIntentEventHandler<ShowBackupConfigurationWindowIntent>
    {
        private readonly IDriveWindowService _driveWindowService;
        private readonly IAllowedScheduleFolderStrategy _allowedScheduleFolderStrategy;
        private readonly ICustomerSettings _customerSettings;
        private readonly IExternalDriveService _externalDriveService;
        private readonly IWindowQueue<BackupConfigurationParams> _backupConfigWindowQueue;

        public ShowBackupConfigurationWindowIntentHandler(
            [NotNull] IDriveWindowService driveWindowService,
            [NotNull] IExternalDriveService externalDriveService,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] IAllowedScheduleFolderStrategy allowedScheduleFolderStrategy,
            [NotNull] IWindowQueue<BackupConfigurationParams> backupConfigWindowQueue)
        {
            if (driveWindowService == null)
                throw new ArgumentNullException(nameof(driveWindowService), @"[NullGuard] driveWindowService is null.");

            if (externalDriveService == null)
                throw new ArgumentNullException(nameof(externalDriveService), @"[NullGuard] externalDriveService is null.");

            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings), @"[NullGuard] customerSettings is null.");

            if (allowedScheduleFolderStrategy == null)
                throw new ArgumentNullException(nameof(allowedScheduleFolderStrategy), @"[NullGuard] allowedScheduleFolderStrategy is null.");

            if (backupConfigWindowQueue == null)
                throw new ArgumentNullException(nameof(backupConfigWindowQueue), @"[NullGuard] backupConfigWindowQueue is null.");

            _driveWindowService = driveWindowService;
            _allowedScheduleFolderStrategy = allowedScheduleFolderStrategy;
            _customerSettings = customerSettings;
            _externalDriveService = externalDriveService;
            _backupConfigWindowQueue = backupConfigWindowQueue;
        }

        protected override async Task ExecuteAsync(ShowBackupConfigurationWindowIntent value)
        {
            var backupConfigurationParams = value.BackupConfigurationParams;

            // An unknown mode throws, so any new mode added to the enum needs its own case here.
            switch (backupConfigurationParams.BackupConfigurationMode)
            {
                case BackupConfigurationMode.Create:
                    // A null result from the folder picker ends the handler without opening a
                    // window.
                    var folders = _driveWindowService.ShowModalDialog(
                            ds => ds.ShowFolderSelectionDialog(
                                title: Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title,
                                initialPath: backupConfigurationParams?.InitialPath));

                    if (folders != null)
                    {
                        // Only the first selected path is used. An empty list also gives null here
                        // and goes down the same path as a null entry.
                        var invalidFolder = folders.FirstOrDefault();
                        if (invalidFolder == null)
                        {
                            // The anomaly is reported and the handler returns, so no window is
                            // queued.
                            Assume.ShouldNotHappen($"Folder selection dialog returned a list containing a null path entry : {string.Join(" | ", folders)} ");
                            return;
                        }

                        // A non-empty warning means the folder is not allowed for a schedule; the
                        // user sees the warning and the handler stops.
                        var warningMessage = _allowedScheduleFolderStrategy.GetScheduleFolderWarning(invalidFolder);
                        if (!string.IsNullOrEmpty(warningMessage))
                        {
                            await _driveWindowService.ShowModalDialog(ds => ds.ShowWarning(
                                    Strings.clouddrive_desktop_schedules_restrictedfolder_warningheader,
                                    warningMessage))
                                .ConfigureAwait(false);
                            return;
                        }
                        App.AddBusinessMetric(BusinessMetrics.NumOfAddClick, eventTag: "backup");

                        // A new backup item is built from the chosen folder, and every default is
                        // taken from the current customer settings.
                        backupConfigurationParams.BackupItem = new ScheduledBackupItem(invalidFolder);
                        backupConfigurationParams.DefaultContentFilter = _customerSettings.ContentFilter;
                        backupConfigurationParams.DefaultBackupItemInterval = new BackupItemInterval(
                            _customerSettings.BackupItemInterval);

                        // check if the local path is external or not
                        backupConfigurationParams.DefaultAvoidDuplicates =
                            _customerSettings.EnableDeduplicationForPhotosAndVideos;
                        // When the drive service returns no details for the path, the folder is
                        // treated as not external.
                        backupConfigurationParams.IsExternal =
                            _externalDriveService.GetDetails(invalidFolder)?.IsExternal ?? false;
                    }
                    else
                    {
                        return;
                    }

                    break;
                case BackupConfigurationMode.Edit:
                    // Edit leaves the parameters as they arrived and only counts the click.
                    App.AddBusinessMetric(BusinessMetrics.NumOfEditClick);
                    break;
                case BackupConfigurationMode.AutoConnect:
                    App.AddBusinessMetric(BusinessMetrics.AutoConnectBackup);

                    backupConfigurationParams.DefaultContentFilter = _customerSettings.ContentFilter;
                    backupConfigurationParams.DefaultBackupItemInterval = new BackupItemInterval(_customerSettings.BackupItemInterval);

                    // check if the local path is external or not
                    backupConfigurationParams.DefaultAvoidDuplicates = _customerSettings.EnableDeduplicationForPhotosAndVideos;
                    // A missing backup item short-circuits to false without querying the drive
                    // service, and missing drive details also give false.
                    backupConfigurationParams.IsExternal = backupConfigurationParams.BackupItem != null &&
                        (_externalDriveService.GetDetails(backupConfigurationParams.BackupItem.Path)?.IsExternal ?? false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unrecognized Configuration Type: {backupConfigurationParams.BackupConfigurationMode}");
            }

            // Reached only after a successful Create, Edit or AutoConnect. The window queue then
            // decides when this configuration window is shown.
            await _backupConfigWindowQueue.ShowNext(backupConfigurationParams).ConfigureAwait(false);
        }
    }
}
