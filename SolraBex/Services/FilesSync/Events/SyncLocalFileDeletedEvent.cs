/*
 * An ICloudDriveEvent that carries an immutable Count; the local folder delete operations publish
 * it with the number of entries counted under a removed folder.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class SyncLocalFileDeletedEvent : ICloudDriveEvent
    {
        public int Count { get; }

        public SyncLocalFileDeletedEvent(int count)
        {
            Count = count;
        }
    }
}
