namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// What the menu bar shows for the app status: an icon and a text.
    /// </summary>
    public class StatusNotificationMessage
    {
        public StatusNotificationMessage(NotificationIcon icon, string message)
        {
            Icon = icon;
            Message = message;
        }

        public NotificationIcon Icon { get; }

        public string Message { get; }

        public override string ToString() => $"{Icon}: {Message}";
    }
}
