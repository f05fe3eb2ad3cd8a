/*
 * Shows a toast when a media import starts, and opens the drive window on its backup screen when
 * the toast's button is clicked. OnNext builds the notification from localized strings, attaches
 * the click callback, and then publishes it. The handler keeps no state of its own beyond the two
 * injected services.
 */
using System;

using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.UI.DriveWindow;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class MediaImportStartNotificationHandler : CloudDriveEventHandler<MediaImportStartEvent>
    {
        private readonly IToastNotificationService _notificationService;
        private readonly IDriveWindowService _driveWindowService;

        public MediaImportStartNotificationHandler(IToastNotificationService notificationService, IDriveWindowService driveWindowService)
        {
            if (notificationService == null)
            {
                throw new ArgumentNullException(nameof(notificationService));
            }

            if (driveWindowService == null)
            {
                throw new ArgumentNullException(nameof(driveWindowService));
            }

            _notificationService = notificationService;
            _driveWindowService = driveWindowService;
        }

        public override void OnNext(MediaImportStartEvent value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // A new notification is built for every event, so each media import start publishes
            // its own toast with its own click subscription.
            var notification = new MediaImportStartNotification
            {
                Title = Strings.clouddrive_desktop_notification_mediaimport_title,
                Message = Strings.clouddrive_desktop_notification_mediaimport_message,
                ActionButtonText = Strings.clouddrive_desktop_notification_mediaimport_button,
                IsPersistent = true
            };

            // clicking the toast opens up the login window if necessary.  We don't want that to happen, so clicking the toast opens
            // the app directly to the backup page.
            notification.OnActionClicked.Subscribe(OnActionClicked);

            // Publishing comes after the subscription, so the click callback is already attached
            // when the toast is handed to the service.
            _notificationService.Publish(notification);
        }

        /// <summary>
        /// The clicked notification itself is ignored; every click opens the same window on the
        /// same screen.
        /// </summary>
        private void OnActionClicked(IToastNotification mediaImportStartNotification)
        {
            // The window starts on the backup screen, and its launch is tagged as coming from
            // autoplay.
            _driveWindowService.Show(
                new DriveWindowParams
                {
                    InitialScreen = Screen.Backup,
                    LaunchSource = DriveWindowLaunchSource.FromAutoplay
                });
        }
    }
}
