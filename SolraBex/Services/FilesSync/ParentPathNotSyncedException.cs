using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>The parent folder of a local item has no cloud node yet.</summary>
    public class ParentPathNotSyncedException : Exception
    {
        public ParentPathNotSyncedException(string parentPath) : base($"The parent folder '{parentPath}' is not synced yet")
        {
            ParentPath = parentPath;
        }

        public string ParentPath { get; }
    }
}
