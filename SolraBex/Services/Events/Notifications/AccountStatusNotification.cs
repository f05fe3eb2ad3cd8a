/*
 * Marker subclass of CloudDriveNotification that adds no members, only a distinct type.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class AccountStatusNotification : CloudDriveNotification
    {
    }
}
