/*
 * Push event asking for a report; it has no payload, only its GetReport health metric.
 */
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.PushNotifications.Events
{
    public class GetReportNotificationEvent : PushNotificationEvent
    {
        public override HealthMetrics.PushNotifications NotificationMetric => HealthMetrics.PushNotifications.GetReport;
    }
}
