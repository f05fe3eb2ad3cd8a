/*
 * Sets up transfer performance reporting for sync downloads, typed on sync queue events and sync
 * download completion events, and reports under the health name SyncDownloads.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// With NullGuard validation off for this class, the hand-written checks are what throw on null
    /// constructor arguments.
    /// </summary>
    [NullGuard(ValidationFlags.None)]
    public class SyncDownloadPerformanceEventHandler : TransferPerformanceEventHandler<ISyncQueueEvent, FileSyncDownloadCompletedEvent>
    {
        public SyncDownloadPerformanceEventHandler(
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

            // Passing lambdas instead of values lets the window length and metric cap follow the
            // settings each time they are invoked.
            StartTickTock(timer, () => appSettings.TransferMetricsMaxWindowInSeconds, () => appSettings.TransferMetricsMetricsMaxCount);
        }

        public override string HealthName => "SyncDownloads";
    }
}
