/*
 * Display row for a sync transfer record. Its status text follows the same error, then
 * retry-warning, then status order as downloads, using sync wording and showing progress beside
 * the status.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class SyncItem : TransferItem
    {
        public SyncItem([NotNull] ITransferRecord record)
            : base(record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
        }
        
        /// <summary>
        /// Converts the transfer status into the sync status type.
        /// </summary>
        public SyncStatus SyncStatus
        {
            get => Status.ToSyncStatus();
        }

        public override string StatusString
        {
            get => Status == TransferStatus.Errored
                ? ErrorCode.GetShortString()
                : RetryNeedsUserAttention
                    ? Strings.clouddrive_desktop_statuswindow_statuswarning
                    : Status.GetSyncString();
        }

        public override string DisplayStatusString
        {
            // P0 formats a fraction as a whole percentage, so "Syncing" at 0.5 gives "Syncing:
            // 50%" (the exact form depends on culture).
            get => $"{StatusString}: {Progress:P0}";
        }

        public override string StatusToolTip
        {
            get
            {
                // Completing is checked first, so it gets its detailed text even ahead of the
                // error and retry branches.
                if (Status == TransferStatus.Completing)
                {
                    return Strings.clouddrive_desktop_statuswindow_statuscompleting_detail;
                }

                return Status == TransferStatus.Errored
                    ? ErrorCode.GetLongString()
                    : RetryNeedsUserAttention
                        ? ErrorCode.GetLongString() + System.Environment.NewLine +
                          Strings.clouddrive_desktop_statuswindow_errorlong_willretry
                        : Status.GetSyncString();
            }
        }
    }
}
