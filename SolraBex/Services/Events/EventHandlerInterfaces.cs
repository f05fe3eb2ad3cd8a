/*
 * Binds the handler contract to each bus's event type. The general, transfer and performance
 * handlers are disposable, and the transfer handler can also observe transfer events. The two
 * conditional variants don't declare IDisposable themselves.
 */
using System;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events
{
    public interface ICloudDriveEventHandler : IEventHandler<ICloudDriveEvent>, IDisposable
    {
    }

    /// <summary>
    /// Being an IObserver as well, it can be subscribed directly to an observable source of
    /// transfer events.
    /// </summary>
    public interface ITransferEventHandler : IEventHandler<ITransferEvent>, IObserver<ITransferEvent>, IDisposable
    {
    }

    public interface IPerformanceEventHandler : IEventHandler<IPerformanceEvent>, IDisposable
    {
    }

    /// <summary>
    /// Subscribed by EventHandlerWorker only while IsSatisfied is false.
    /// </summary>
    public interface IConditionalCloudDriveEventHandler : IConditionalEventHandler, IEventHandler<ICloudDriveEvent>
    {
    }

    /// <summary>
    /// Transfer counterpart of the conditional handler above.
    /// </summary>
    public interface IConditionalTransferEventHandler : IConditionalEventHandler, IEventHandler<ITransferEvent>
    {
    }
}
