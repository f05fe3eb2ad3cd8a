/*
 * Adds nothing to CloudDriveNotification, so subscribers can tell it apart only by type.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class AppStatusNotification : CloudDriveNotification
    {
    }
}
