/*
 * Returns a warning text for a local path chosen as a schedule folder.
 */
namespace Amazon.CloudDrive.UI
{
    public interface IAllowedScheduleFolderStrategy
    {
        string GetScheduleFolderWarning(string localPath);
    }
}
