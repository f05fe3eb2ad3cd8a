/*
 * Sets up transfer performance reporting for manual uploads, typed on upload queue events and
 * upload completion events, and reports under the health name Uploads.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    [NullGuard(ValidationFlags.None)]
    public class UploadPerformanceEventHandler : TransferPerformanceEventHandler<IUploadQueueEvent, FileUploadCompletedEvent>
    {
        public UploadPerformanceEventHandler(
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

            // The lambdas re-read the window length and metric cap from settings on each call, so
            // the values are not fixed at construction.
            StartTickTock(timer, () => appSettings.TransferMetricsMaxWindowInSeconds, () => appSettings.TransferMetricsMetricsMaxCount);
        }

        /// <summary>
        /// This name matches the manual upload case in
        /// FileTransferCompletedPerformanceEventHandler.
        /// </summary>
        public override string HealthName => "Uploads";
    }
}
