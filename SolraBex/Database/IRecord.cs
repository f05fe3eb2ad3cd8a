/*
 * Read-only fields shared by every transfer record: identity, parent, schedule, node and path,
 * size, timestamps, and the transfer status, error code, target type and retry reason.
 */
using System;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.Database
{
  public interface IRecord
  {
    long Id { get; }
    string ParentId { get; }
    long Size { get; }
    string ScheduleId { get; }
    string NodeId { get; }
    string FriendlyName { get; }
    string Path { get; }
    DateTimeOffset ModifiedDate { get; }
    DateTimeOffset StatusChanged { get; }
    DateTimeOffset SortDate { get; }
    /// <summary>
    /// TransferStatus is declared with Flags, so its values are powers of two and can be combined.
    /// </summary>
    TransferStatus Status { get; }
    TransferError ErrorCode { get; }
    TargetType TargetType { get; }
    RetryReason RetryReason { get; }
  };
}
