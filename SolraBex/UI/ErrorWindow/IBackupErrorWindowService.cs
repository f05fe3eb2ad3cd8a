/*
 * Declares a window service interface that adds no members to IAsyncWindowService of string.
 */
namespace Amazon.CloudDrive.UI.BackupErrorWindow
{
    public interface IBackupErrorWindowService : IAsyncWindowService<string>
    {
    }
}
