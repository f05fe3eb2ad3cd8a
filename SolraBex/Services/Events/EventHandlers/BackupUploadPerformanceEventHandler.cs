/*
 * Sets up transfer performance reporting for backup uploads. The handler is typed on upload queue
 * events and backup completion events, and it reports under the health name BackupUploads.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// NullGuard validation is switched off for this class, so the explicit checks below are what
    /// reject null arguments.
    /// </summary>
    [NullGuard(ValidationFlags.None)]
    public class BackupUploadPerformanceEventHandler : TransferPerformanceEventHandler<IUploadQueueEvent, FileBackupCompletedEvent>
    {
        public BackupUploadPerformanceEventHandler(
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

            // The window length and metric cap are passed as lambdas, so each time they are
            // invoked they read the current settings values rather than values captured at
            // construction.
            StartTickTock(timer, () => appSettings.TransferMetricsMaxWindowInSeconds, () => appSettings.TransferMetricsMetricsMaxCount);
        }

        /// <summary>
        /// This string is one of the upload names that FileTransferCompletedPerformanceEventHandler
        /// checks before it adds size pivots and business metrics.
        /// </summary>
        public override string HealthName => "BackupUploads";
    }
}
