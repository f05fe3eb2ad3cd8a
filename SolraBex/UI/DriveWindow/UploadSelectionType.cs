/*
 * Choice between uploading files or folders, where Files is the default.
 */
namespace Amazon.CloudDrive.UI.DriveWindow
{
    public enum UploadSelectionType
    {
        Files,
        Folders
    }
}
