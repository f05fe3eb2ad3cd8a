/*
 * Marker event with no payload; subscribers react to its type alone.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class CustomerSettingsAvailableEvent : ICloudDriveEvent
    {
    }
}
