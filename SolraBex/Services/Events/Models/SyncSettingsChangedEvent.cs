/*
 * Payload-free event whose type alone signals that sync settings changed.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class SyncSettingsChangedEvent : ICloudDriveEvent
    {
    }
}
