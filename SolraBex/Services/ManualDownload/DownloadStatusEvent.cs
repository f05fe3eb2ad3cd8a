/*
 * Plain property bag describing one download's transfer state through ITransferEvent: the node and
 * parent ids, local path, status, error code, size, retry bookkeeping and dates. It has no logic
 * and is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    [ExcludeFromCodeCoverage]
    public class DownloadStatusEvent : ITransferEvent
    {
        public long Id { get; set; }
        public string NodeId { get; set; }
        public string Path { get; set; }
        public Database.TransferStatus Status { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public DateTimeOffset StatusChanged { get; set; }
        public Database.TransferError ErrorCode { get; set; }
        public DateTimeOffset AddedDate { get; set; }
        public long Size { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset SortDate { get; set; }
        public TargetType TargetType { get; set; }
        public string FriendlyName { get; set; }
        public int Retries { get; set; }
        /// <summary>
        /// Nullable, unlike the other dates, so a missing next retry time is represented as null.
        /// </summary>
        public DateTimeOffset? NextRetry { get; set; }
        public Database.RetryReason RetryReason { get; set; }
        public string ScheduleId { get; set; }
        public string ParentId { get; set; }
    }
}
