/*
 * Carries no data; its type alone signals that the UI is ready.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class AppUiReadyEvent : ICloudDriveEvent
    {
    }
}
