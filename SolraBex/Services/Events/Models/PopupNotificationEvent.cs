namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// An event that tells the app that a new Popup Notification is available
    /// </summary>
    public abstract class PopupNotificationEvent : ICloudDriveEvent
    {
        /// <summary>
        /// Subclasses fix Unread, so subscribers can check the flag instead of the concrete type.
        /// </summary>
        public PopupNotificationEvent(bool unread)
        {
            Unread = unread;
        }

        public bool Unread { get; }
    }

    /// <summary>
    /// An event that tells the app that some new Popup Notifications are flagged unread.
    /// </summary>
    public class PopupNotificationUnreadEvent : PopupNotificationEvent
    {
        /// <summary>
        /// Always raised with Unread set to true.
        /// </summary>
        public PopupNotificationUnreadEvent() : base(true)
        {
        }
    }

    /// <summary>
    /// An event that tells the app that some of the Popup Notifications are now marked 'read'.
    /// </summary>
    public class PopupNotificationReadEvent : PopupNotificationEvent
    {
        /// <summary>
        /// Always raised with Unread set to false.
        /// </summary>
        public PopupNotificationReadEvent() : base(false)
        {
        }
    }
}
