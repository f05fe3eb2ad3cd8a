/*
 * Opens the backup configuration window in edit mode for the backup selected in the drive window.
 * Execute expects the DriveWindowViewModel as its parameter and walks to the selected backup item.
 * It then publishes a ShowBackupConfigurationWindowIntent through the event service instead of
 * opening a window itself.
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
    public class EditSelectedBackupCommand : CommandBase
    {
        private readonly IEventService _eventService;

        public EditSelectedBackupCommand(IEventService eventService)
        {
            _eventService = eventService;
        }

        public override void Execute(object parameter)
        {
            // Any other parameter type, including null, makes the command a silent no-op.
            var driveWindowViewModel = parameter as DriveWindowViewModel;

            if (driveWindowViewModel == null)
            {
                return;
            }

            if (driveWindowViewModel.BackupScreenViewModel?.BackupItemsViewModel?.SelectedItem == null)
            {
                return;
            }

            // A non-null selection of any other type yields null here and ends the command without
            // publishing an intent.
            var selectedItem = driveWindowViewModel.BackupScreenViewModel?.BackupItemsViewModel?.SelectedItem as ScheduledBackupItem;

            if (selectedItem == null)
            {
                return;
            }

            _eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams(selectedItem)
            {
                BackupConfigurationMode = BackupConfigurationMode.Edit,
                CanChangeDestination = true
            }));
        }
    }
}
