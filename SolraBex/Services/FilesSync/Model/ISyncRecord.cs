/*
 * Extends ITransferRecord with a read-only sync status and transfer type, both of which are flag
 * enums.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public interface ISyncRecord : ITransferRecord
    {
        SyncStatus Status { get; }
        SyncTransferType TransferType { get; }
    }
}
