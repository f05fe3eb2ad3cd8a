/*
 * Display row for a download transfer record. Status text shows the error when the transfer
 * errored, then a warning when a retry needs the user's attention, and otherwise the download
 * wording for the status.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class DownloadItem : TransferItem
    {
        public DownloadItem([NotNull] ITransferRecord record)
            : base(record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
        }
       
        /// <summary>
        /// A download can be viewed only when it also has a non-empty local full path.
        /// </summary>
        public override bool CanViewItem
        {
            get => base.CanViewItem && !string.IsNullOrEmpty(FullPath);
        }

        public override string StatusString
        {
            get => Status == TransferStatus.Errored
                ? ErrorCode.GetShortString()
                : RetryNeedsUserAttention
                    ? Strings.clouddrive_desktop_statuswindow_statuswarning
                    : Status.GetDownloadString();
        }

        public override string StatusToolTip
        {
            // The retry case pairs the long error text with a note on its own line that the
            // transfer will be retried.
            get => Status == TransferStatus.Errored
                ? ErrorCode.GetLongString()
                : RetryNeedsUserAttention
                    ? ErrorCode.GetLongString() + Environment.NewLine +
                      Strings.clouddrive_desktop_statuswindow_errorlong_willretry
                    : Status.GetDownloadString();
        }
    }
}
