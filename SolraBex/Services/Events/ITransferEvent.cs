/*
 * Declares the toast priority levels and the shape of a transfer event, with the item's path,
 * size, dates, status, error, target type, retry state and node ids.
 */
using System;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Enumeration;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Medium is the first member, so it is the value of a priority left unset.
    /// </summary>
    public enum ToastNotificationPriority
    {
        Medium,
        High
    }

    /// <summary>
    /// Represents a Transfer Event Sent to the UI via Stub.
    /// </summary>
    public interface ITransferEvent : ITransferRecord, IRecord
    {
        /// <summary>
        /// Declared with new, this member and the other new members hide the same-named members
        /// inherited from ITransferRecord or IRecord. Code holding an ITransferEvent reference
        /// binds to these declarations.
        /// </summary>
        new long Id { get; set; }

        string Path { get; set; }

        new long Size { get; set; }

        DateTimeOffset CreatedDate { get; set; }

        DateTimeOffset ModifiedDate { get; set; }

        new DateTimeOffset StatusChanged { get; set; }

        new TransferStatus Status { get; set; }

        TransferError ErrorCode { get; set; }

        TargetType TargetType { get; set; }

        int Retries { get; set; }

        /// <summary>
        /// Nullable, so an event can have no retry time scheduled.
        /// </summary>
        DateTimeOffset? NextRetry { get; set; }

        RetryReason RetryReason { get; set; }

        DateTimeOffset SortDate { get; set; }

        string FriendlyName { get; set; }

        string ScheduleId { get; set; }

        string NodeId { get; set; }

        string ParentId { get; set; }
    }
}
