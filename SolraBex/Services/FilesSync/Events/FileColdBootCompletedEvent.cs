using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    /// <summary>
    /// Event raised when cold boot file scan task completes properly.
    /// </summary>
    public class FileColdBootCompletedEvent : ICloudDriveEvent
    {
        
    }
}
