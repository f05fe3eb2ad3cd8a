/*
 * Shows the local folder of the backup selected in the drive window by publishing a
 * ShowFolderIntent, tagged with the SelectiveSyncLocal metric, through the event service. The
 * parameter must be the DriveWindowViewModel, and every failed check returns silently.
 */
using System.Reactive.Linq;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.Commands
{
    public class RevealSelectedBackupCommand : CommandBase
    {
        private readonly IEventService _eventService;

        public RevealSelectedBackupCommand(IEventService eventService)
        {
            _eventService = eventService;
        }

        public override void Execute(object parameter)
        {
            var driveWindowViewModel = parameter as DriveWindowViewModel;

            if (driveWindowViewModel == null)
            {
                return;
            }

            // An empty selection and a selection of another type both end here or at the cast
            // below, without publishing an intent.
            if (driveWindowViewModel.BackupScreenViewModel?.BackupItemsViewModel?.SelectedItem == null)
            {
                return;
            }

            var scheduledBackupItem = driveWindowViewModel.BackupScreenViewModel?.BackupItemsViewModel?.SelectedItem as ScheduledBackupItem;

            // A scheduled item with a null or empty Path is skipped, since there would be no
            // folder to show.
            if (scheduledBackupItem == null || string.IsNullOrEmpty(scheduledBackupItem.Path))
            {
                return;
            }

            _eventService.Publish(new ShowFolderIntent(scheduledBackupItem.Path, BusinessMetrics.SelectiveSyncLocal));
        }
    }
}
