/*
 * Signals that a media import is starting, with a settable upload destination string.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class MediaImportStartEvent : ICloudDriveEvent
    {
        public string UploadDestination { get; set; }
    }
}
