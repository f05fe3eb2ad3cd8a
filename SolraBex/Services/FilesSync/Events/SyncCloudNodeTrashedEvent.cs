/*
 * An ICloudDriveEvent that carries a single Count, set once in the constructor and read-only
 * afterwards.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class SyncCloudNodeTrashedEvent : ICloudDriveEvent
    {
        public int Count { get; }

        public SyncCloudNodeTrashedEvent(int count)
        {
            Count = count;
        }
    }
}
