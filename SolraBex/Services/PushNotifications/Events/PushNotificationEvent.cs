/*
 * Base for parsed push messages. The protected constructor allows only subclasses, and each
 * overrides the metric counted when it arrives.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.PushNotifications.Events
{
    public class PushNotificationEvent : ICloudDriveEvent
    {
        protected PushNotificationEvent()
        {
        }

        public virtual HealthMetrics.PushNotifications NotificationMetric => HealthMetrics.PushNotifications.UnknownMessage;
    }
}
