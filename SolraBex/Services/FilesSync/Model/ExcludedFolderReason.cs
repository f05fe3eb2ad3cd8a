/*
 * Reasons a folder is excluded. None is 0, so default(ExcludedFolderReason) is None.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public enum ExcludedFolderReason
    {
        None = 0,
        ProtectedFolder,
        ManualUpload,
        NewCloudFolder
    }
}
