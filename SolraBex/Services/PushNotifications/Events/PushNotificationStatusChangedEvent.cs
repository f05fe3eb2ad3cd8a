/*
 * Published by PushNotificationService: true after a successful subscribe, false when a connection
 * loss is handled as unintentional.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.PushNotifications.Events
{
    public class PushNotificationStatusChangedEvent : ICloudDriveEvent
    {
        public PushNotificationStatusChangedEvent(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}
