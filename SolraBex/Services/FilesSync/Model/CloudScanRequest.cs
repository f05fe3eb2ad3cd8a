/*
 * A scan request whose Type is fixed to CloudScan; the scanner reads its two settable flags.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public class CloudScanRequest : ISyncReconciliationRequest
    {
        public ScanType Type => ScanType.CloudScan;

        public bool ForceGetChanges { get; set; }
        public bool CheckForNewFolders { get; set; }
    }
}
