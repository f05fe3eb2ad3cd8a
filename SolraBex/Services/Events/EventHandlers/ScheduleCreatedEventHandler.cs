/*
 * Listens to schedule change events and shows a toast in the drive window when a schedule has been
 * created; every other change type is ignored.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <inheritdoc />
    /// <summary>
    /// Displays a toast a backup has been created.
    /// </summary>
    public class ScheduleCreatedEventHandler : CloudDriveEventHandler<ScheduleChangedEvent>
    {
        private readonly IDriveWindowService _driveWindowService;

        public ScheduleCreatedEventHandler(IDriveWindowService driveWindowService)
        {
            if (driveWindowService == null) throw new ArgumentNullException(nameof(driveWindowService));

            _driveWindowService = driveWindowService;
        }

        /// <inheritdoc />
        public override void OnNext(ScheduleChangedEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Only ScheduleChangeType.Create produces a toast; any other change type returns
            // without showing anything.
            if (value.ScheduleChangeType != ScheduleChangeType.Create)
                return;

            // The toast text is the backup-created message from the Strings resources.
            _driveWindowService.ShowToast(Strings.clouddrive_desktop_hometab_uploadstarted_backupcreatedmessage, true);
        }
    }
}
