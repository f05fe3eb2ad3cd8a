/*
 * Type-only subclass of CloudDriveNotification with no added fields or logic.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class ToastUpdateAvailableNotification : CloudDriveNotification
    {
    }
}
