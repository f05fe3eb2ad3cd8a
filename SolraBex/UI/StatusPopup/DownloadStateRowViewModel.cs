/*
 * Drives the download row of the status popup, which is tied to the Restore screen. It supplies
 * the download icon, transferring text and completed text to the shared transfer-row base. Its
 * only action is one retry request that covers all errored downloads, followed by a health metric.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public sealed class DownloadStateRowViewModel : TransferStateRowViewModel<IGlobalDownloadTransferState>
    {
        private static readonly ImageType _transferringIcon = ImageType.DownloadBlue;

        public DownloadStateRowViewModel(
            [NotNull] IGlobalDownloadTransferState downloadTransferState,
            [NotNull] IEventService eventService)
            : base(downloadTransferState, eventService)
        {
            if (downloadTransferState == null) throw new ArgumentNullException(nameof(downloadTransferState));
            if(eventService == null) throw new ArgumentNullException(nameof(eventService));
        }

        protected override Screen TabType => Screen.Restore;
        protected override ImageType TransferringIcon => _transferringIcon;
        protected override string TransferringText => Strings.clouddrive_desktop_statuspopup_downloading;
        protected override string CompletedText => Strings.clouddrive_desktop_statuspopup_downloadcomplete;

        protected override void Action()
        {
            // Only RetryErrored does anything here, so every other action type is a no-op. The
            // intent carries no id, so a single request covers all failed downloads.
            if (ActionType == CallToAction.RetryErrored)
            {
                EventService.Publish(new RetryErroredDownloadsIntent());
                App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.RetryErrored, Pivots.TransferMode.Restore);
            }
        }
    }
}
