/*
 * Sets up transfer performance reporting for sync uploads, typed on sync queue events and sync
 * upload completion events, and reports under the health name SyncUploads.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    [NullGuard(ValidationFlags.None)]
    public class SyncUploadPerformanceEventHandler : TransferPerformanceEventHandler<ISyncQueueEvent, FileSyncUploadCompletedEvent>
    {
        public SyncUploadPerformanceEventHandler(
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

            // The settings are wrapped in lambdas, so the window length and metric cap are read
            // whenever the lambdas are invoked.
            StartTickTock(timer, () => appSettings.TransferMetricsMaxWindowInSeconds, () => appSettings.TransferMetricsMetricsMaxCount);
        }

        /// <summary>
        /// This matches one of the upload names that FileTransferCompletedPerformanceEventHandler
        /// checks for size pivots and business metrics.
        /// </summary>
        public override string HealthName => "SyncUploads";
    }
}
