/*
 * An immutable notice that the reported sync status of a local path changed, with the new status
 * and whether the path is a folder; ToString leaves out the folder flag.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>The reported sync status of a local path changed.</summary>
    public class StatusChanged
    {
        public StatusChanged(string localPath, SyncStatus status, bool isDirectory)
        {
            LocalPath = localPath;
            Status = status;
            IsDirectory = isDirectory;
        }

        public string LocalPath { get; }

        public SyncStatus Status { get; }

        public bool IsDirectory { get; }

        public override string ToString() => $"{LocalPath}: {Status}";
    }
}
