/*
 * A CloudDriveNotification with no extra state; its behaviour is entirely inherited.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class SyncDeletesNotification : CloudDriveNotification
    {
    }
}
