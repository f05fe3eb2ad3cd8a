namespace Amazon.CloudDrive.Services
{
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.Events.Models;

    /// <summary>
    /// Bus for general app events (EventService).
    /// </summary>
    public interface IEventService : IEventServiceBase<ICloudDriveEvent>
    {
    }

    /// <summary>
    /// Bus for transfer record events (TransferEventService).
    /// </summary>
    public interface ITransferEventService : IEventServiceBase<ITransferEvent>
    {
    }

    /// <summary>
    /// Bus for file transfer performance events (PerformanceEventService).
    /// </summary>
    public interface IPerformanceEventService : IEventServiceBase<IPerformanceEvent>
    {
    }
}
