using System;
using System.Reactive.Concurrency;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Serilog;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The backup event service will publish and subscribe to IBackupEvent
    /// </summary>
    public class BackupEventService : EventServiceBase<IBackupEvent>, IBackupEventService
    {
        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        /// <param name="scheduler">The scheduler to use</param>
        public BackupEventService(IScheduler scheduler, ILogger logger)
            : base(scheduler, logger)
        {
            // The base constructor has already received the arguments by the time these checks
            // run.
            if (scheduler == null)
            {
                throw new ArgumentNullException(nameof(scheduler), "[NullGuard] scheduler is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }
        }
    }
}
