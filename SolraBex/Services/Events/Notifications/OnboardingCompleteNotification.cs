/*
 * Inherits all fields and observable streams from CloudDriveNotification unchanged.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class OnboardingCompleteNotification : CloudDriveNotification
    {
    }
}
