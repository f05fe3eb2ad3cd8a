/*
 * An immutable record of one watcher change: its path, the kind of change and whether it hit a
 * file or folder.
 */
namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// One change reported by a file system watcher.
    /// </summary>
    public class FileSystemEvent
    {
        /// <summary>
        /// Nothing is checked here, so a null path is kept and prints as empty.
        /// </summary>
        public FileSystemEvent(string fullPath, ChangeType changeType, TargetType targetType)
        {
            FullPath = fullPath;
            ChangeType = changeType;
            TargetType = targetType;
        }

        public string FullPath { get; }

        public ChangeType ChangeType { get; }

        public TargetType TargetType { get; }

        public override string ToString() => $"{ChangeType} {TargetType} {FullPath}";
    }
}
