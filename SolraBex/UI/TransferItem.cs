/*
 * Shared base for upload, download and sync rows. It copies the retry count, creation date and
 * next-retry time from the record once, when built. These properties are get-only, so they keep
 * those values afterward.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public abstract class TransferItem : RecordItem
    {
        public int Retries { get; }

        public bool ShowLastModifiedDate { get; }

        public DateTimeOffset CreatedDate { get; }

        public DateTimeOffset? NextRetry { get; }

        protected TransferItem([NotNull] ITransferRecord record)
            : base(record)
        {
            Retries = record.Retries;
            // Every transfer row shows a last-modified date.
            ShowLastModifiedDate = true;
            CreatedDate = record.CreatedDate;
            NextRetry = record.NextRetry;
        }
    }
}
