/*
 * Backs the view shown when there are no backups, with one command that publishes an intent to
 * launch the get-started flow through the event service.
 */
using System;
using System.Windows.Input;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public class EmptyBackupStateViewModel : ReactiveLiteObject
    {
        public EmptyBackupStateViewModel(IEventService eventService)
        {
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            // The command ignores its parameter and never checks CanExecute conditions.
            OpenGetStartedCommand = new DelegateCommand(_ =>
            {
                eventService.Publish(new LaunchGetStartedIntent());
            });
        }

        public ICommand OpenGetStartedCommand { get; }
    }
}
