/*
 * Defines a sync event as a read-write record that joins ITransferEvent and ISyncRecord. Status
 * and TransferType are declared again here with setters. A class that implements them as public
 * get/set properties therefore also satisfies the get-only members of ISyncRecord. Id, dates,
 * error code and node ids travel with the event.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.Events;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public interface ISyncEvent
        : ITransferEvent, ISyncRecord
    {
        long Id { get; set; }
        string Path { get; set; }
        long Size { get; set; }
        DateTimeOffset CreatedDate { get; set; }
        DateTimeOffset ModifiedDate { get; set; }
        DateTimeOffset StatusChanged { get; set; }
        DateTimeOffset SortDate { get; set; }
        SyncStatus Status { get; set; }
        TransferError ErrorCode { get; set; }
        TargetType TargetType { get; set; }
        SyncTransferType TransferType { get; set; }
        string FriendlyName { get; set; }

        string NodeId { get; set; }
        string ParentId { get; set; }
    }
}
