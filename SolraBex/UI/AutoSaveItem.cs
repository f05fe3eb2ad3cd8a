/*
 * Wraps an auto-save record as a UI row item. It copies the record's path fields at construction
 * and decides when the item can be opened. Its status text and tooltip come from extension methods
 * on the transfer status, which are given the error code.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    [PublicAPI]
    public sealed class AutoSaveItem : RecordItem
    {
        public AutoSaveItem([NotNull] IAutoSaveRecord record)
            : base(record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");

            ParentPath = record.ParentPath;
            // Falls back to an empty string so RelativePath is never null, keeping its NotNull
            // contract.
            RelativePath = record.RelativePath ?? string.Empty;
            RelativeParentPath = record.RelativeParentPath;
        }

        [CanBeNull]
        public string ParentPath { get; }
        [NotNull]
        public string RelativePath { get; }
        [CanBeNull]
        public string RelativeParentPath { get; }

        public override bool CanViewItem
        {
            get
            {
                // Because && binds tighter than ||, there are three alternatives. The first is a
                // file that the base allows and that has both NodeId and ParentId set. The second
                // is an error that needs photo library permissions. The third is a user-skipped
                // item, whatever the other checks say.
                return base.CanViewItem
                   && TargetType == TargetType.File
                   && !string.IsNullOrEmpty(NodeId)
                   && !string.IsNullOrEmpty(ParentId)
                    || Status == TransferStatus.Errored && ErrorCode == TransferError.NeedsPhotoLibraryPermissions
                    || UserStatus == UserStatus.Skipped;
            }
        }

        public override string StatusString
        {
            get
            {
                return Status.GetDisplayString(ErrorCode, ErrorNeedsUserAttention);
            }
        }

        public override string StatusToolTip
        {
            get
            {
                return Status.GetToolTip(ErrorCode);
            }
        }
    }
}
