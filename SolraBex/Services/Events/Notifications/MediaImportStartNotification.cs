/*
 * Empty subclass whose type alone distinguishes it from other notifications.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class MediaImportStartNotification : CloudDriveNotification
    {
    }
}
