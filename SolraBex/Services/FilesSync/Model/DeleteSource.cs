using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Services.FilesSync.SyncRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>
    /// Why a local file or folder is being removed; the three cases all follow the local delete
    /// path.
    /// </summary>
    public enum DeleteSource
    {
        /// <summary>
        /// Selective sync - local file/folder unselect
        /// </summary>
        UnselectedLocally,

        /// <summary>
        /// Moved a file to an unselected folder in the cloud. Equivalent of local file delete
        /// </summary>
        MovedFileToUnselectedFolderInCloud,

        /// <summary>
        /// A local file/folder deletion
        /// </summary>
        LocalDelete
    }
}
