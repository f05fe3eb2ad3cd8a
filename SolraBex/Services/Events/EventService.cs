/*
 * Declares three event services that differ only in the event interface they carry. All behaviour
 * comes from EventServiceBase, and each constructor only forwards its scheduler and logger.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using System.Reactive.Concurrency;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Infrastructure;
    using Amazon.CloudDrive.Services.Events.Models;
    using JetBrains.Annotations;
    using Serilog;

    /// <summary>
    /// Closes the base over ICloudDriveEvent, the same event interface that the conditional
    /// handlers consume.
    /// </summary>
    public class EventService : EventServiceBase<ICloudDriveEvent>, IEventService
    {
        public EventService([NotNull] IScheduler scheduler, [NotNull] ILogger logger)
            : base(scheduler, logger)
        {
        }
    }

    public class PerformanceEventService : EventServiceBase<IPerformanceEvent>, IPerformanceEventService
    {
        public PerformanceEventService([NotNull] IScheduler scheduler, [NotNull] ILogger logger)
            : base(scheduler, logger)
        {
        }
    }

    public class TransferEventService : EventServiceBase<ITransferEvent>, ITransferEventService
    {
        public TransferEventService([NotNull] IScheduler scheduler, [NotNull] ILogger logger)
            : base(scheduler, logger)
        {
        }
    }
}
