/*
 * Push event asking for logs; it carries no data, only its own health metric.
 */
namespace Amazon.CloudDrive.Services.PushNotifications.Events
{
    public class GetLogsNotificationEvent : PushNotificationEvent
    {
        public override HealthMetrics.PushNotifications NotificationMetric => HealthMetrics.PushNotifications.GetLogs;
    }
}
