/*
 * Push event asking for changes. The parser sets ChangeWindow from the message's WindowSeconds, or
 * else from the app's dedupe-window setting.
 */
using System;

namespace Amazon.CloudDrive.Services.PushNotifications.Events
{
    public class GetChangesNotificationEvent : PushNotificationEvent
    {
        public GetChangesNotificationEvent(TimeSpan changeWindow)
        {
            ChangeWindow = changeWindow;
        }

        public override HealthMetrics.PushNotifications NotificationMetric => HealthMetrics.PushNotifications.GetChanges;
        public TimeSpan ChangeWindow { get; }
    }
}
