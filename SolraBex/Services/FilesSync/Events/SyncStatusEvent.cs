/*
 * A mutable record of one file's sync state, exposed both as an ISyncEvent and as an
 * ITransferEvent. Most properties are plain get/set values. The only derived value is the transfer
 * status: IRecord.Status and ITransferEvent.Status both compute it from Status together with
 * Retries through ToTransferStatus.
 */
using System;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class SyncStatusEvent : 
        ISyncEvent, ITransferEvent
    {
        public long Id { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public DateTimeOffset StatusChanged { get; set; }

        public DateTimeOffset SortDate { get; set; }

        public SyncStatus Status { get; set; }

        public TransferError ErrorCode { get; set; }

        public TargetType TargetType { get; set; }

        public SyncTransferType TransferType { get; set; }

        public string FriendlyName { get; set; }

        public int Retries { get; set; }

        public DateTimeOffset? NextRetry { get; set; }

        public RetryReason RetryReason { get; set; }

        public string ScheduleId { get; set; }

        public string NodeId { get; set; }

        public string ParentId { get; set; }

        TransferStatus IRecord.Status => Status.ToTransferStatus(Retries);

        #region Implementation of ITransferEvent

        /// <summary>
        /// A write converts the TransferStatus back with ToSyncStatus and leaves Retries untouched,
        /// so a read after a write also depends on the existing Retries.
        /// </summary>
        TransferStatus ITransferEvent.Status { 
            get => Status.ToTransferStatus(Retries);
            set => Status = value.ToSyncStatus();
        }

        #endregion
    }
}
