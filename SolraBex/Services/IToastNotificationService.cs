/*
 * Publishes toast notifications, taking one IToastNotification per call.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services
{
    public interface IToastNotificationService
    {
        void Publish(IToastNotification notification);
    }
}
