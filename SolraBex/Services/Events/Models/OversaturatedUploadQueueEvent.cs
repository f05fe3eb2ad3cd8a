/*
 * Sealed marker event without data; its type is the whole message.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public sealed class OversaturatedUploadQueueEvent : ICloudDriveEvent
    {
    }
}
