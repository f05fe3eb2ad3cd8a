/*
 * Marker events for a transfer starting. The sync, download and upload subclasses carry no data
 * and differ only in the queue interface they implement.
 */
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class TransferStartedEvent : ICloudDriveEvent
    {
    }

    public class SyncStartEvent : TransferStartedEvent, ISyncQueueEvent
    {
    }

    public class DownloadStartEvent : TransferStartedEvent, IDownloadQueueEvent
    {
    }

    public class UploadStartEvent : TransferStartedEvent, IUploadQueueEvent
    {
    }
}
