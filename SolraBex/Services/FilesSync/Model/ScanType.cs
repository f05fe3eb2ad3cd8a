/*
 * Kinds of scan. FolderScan is 0 and is therefore the default value.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public enum ScanType
    {
        FolderScan,
        CloudScan,
    }
}
