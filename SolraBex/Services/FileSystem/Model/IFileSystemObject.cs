using System;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    /// <summary>
    /// Common shape of a file or folder, whether it was seen locally or in the cloud.
    /// </summary>
    public interface IFileSystemObject
    {
        string Path { get; }
        /// <summary>
        /// Path of the containing folder, used to group children under a parent.
        /// </summary>
        string ParentPath { get; }
        DateTimeOffset CreatedDate { get; }
        DateTimeOffset ModifiedDate { get; }
        TargetType TargetType { get; }
        long Size { get; }
        string Name { get; }

        /// <summary>
        /// Replaces the local path with based path on the root of the cloud folder
        /// Only used in the diffing, so we get the "apples to apples" comparison
        /// even if the root node names are different.
        /// </summary>
        string GetCloudPath();
    }
}
