/*
 * Display row for an upload transfer record. Its status text and tooltip are built by helper
 * extensions from the status and error code, instead of the branching that downloads and syncs
 * use.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class UploadItem : TransferItem
    {
        public UploadItem([NotNull] ITransferRecord record)
            : base(record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
        }
        
        public override bool CanViewItem
        {
            // Skipped items can always be viewed. Otherwise the base rule must hold, and the item
            // must be a file with a non-empty NodeId.
            get => (base.CanViewItem
                    &&
                    TargetType == TargetType.File &&
                    !string.IsNullOrEmpty(NodeId)) ||
                   UserStatus.Equals(UserStatus.Skipped);
        }

        public override string StatusString
        {
            // This uses ErrorNeedsUserAttention, where the download and sync rows use
            // RetryNeedsUserAttention.
            get => Status.GetDisplayString(ErrorCode, ErrorNeedsUserAttention);
        }

        public override string StatusToolTip
        {
            get => Status.GetToolTip(ErrorCode);
        }
    }
}
