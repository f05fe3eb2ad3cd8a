/*
 * Sets up transfer performance reporting for downloads, typed on download queue events and
 * download completion events, and reports under the health name Downloads.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    [NullGuard(ValidationFlags.None)]
    public class DownloadPerformanceEventHandler : TransferPerformanceEventHandler<IDownloadQueueEvent, FileDownloadCompletedEvent>
    {
        public DownloadPerformanceEventHandler(
            TickTockTimer timer,
            IAppSettings appSettings)
        {
            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            // The lambdas read the window length and metric cap from settings whenever they are
            // invoked, so the values are not fixed when the handler is built.
            StartTickTock(timer, () => appSettings.TransferMetricsMaxWindowInSeconds, () => appSettings.TransferMetricsMetricsMaxCount);
        }

        /// <summary>
        /// This name is not one of the three upload names, so the FileTransferCompleted handler
        /// does not give it size pivots or business metrics.
        /// </summary>
        public override string HealthName => "Downloads";
    }
}
