/*
 * An empty event type with no data; only its type identifies it.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class RootFolderStatusEvent : ICloudDriveEvent
    {
    }
}
