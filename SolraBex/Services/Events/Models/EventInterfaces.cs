using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Marker for the events carried by IPerformanceEventService.
    /// </summary>
    public interface IPerformanceEvent
    {
    }

    /// <summary>
    /// The queue markers pick which transfer performance handler counts an event.
    /// </summary>
    public interface IUploadQueueEvent : ICloudDriveEvent
    {
    }

    public interface IDownloadQueueEvent : ICloudDriveEvent
    {
    }

    public interface ISyncQueueEvent : ICloudDriveEvent
    {
    }

    /// <summary>
    /// A retry of the errored records of Source, upload or download alike.
    /// </summary>
    public interface ITransferDatabaseRetryErroredRecordsEvent : ICloudDriveEvent
    {
        ITransferDatabase Source { get; }
    }
}
