/*
 * Marks a reconciliation request by its ScanType: a folder scan or a cloud scan.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public interface ISyncReconciliationRequest
    {
        ScanType Type { get; }
    }
}
