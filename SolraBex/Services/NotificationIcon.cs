/*
 * Lists the states a notification icon can show, from synced to unread.
 */
namespace Amazon.CloudDrive.Services
{
    public enum NotificationIcon
    {
        Synced,
        Processing,
        Errored,
        Paused,
        Idle,
        NoNetwork,
        UnreadNotifications,
    }
}
