using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Helpers
{
    /// <summary>
    /// Only CalculateFileCount is asynchronous and cancellable; the other members answer
    /// synchronously.
    /// </summary>
    public interface IFolderManager
    {
        string GetFolderPath(FolderType folderType);

        string GetFolderName(FolderType folderType);

        /// <summary>
        /// Lets callers check a folder type before asking for its path or name.
        /// </summary>
        bool IsFolderAvailable(FolderType folderType);

        /// <summary>
        /// Retrive a pixbuf/imageext of the folder which contains the file/folder.
        /// </summary>
        object GetIcon(FolderType folderType);

        /// <summary>
        /// Calculate number of files in the folder
        /// </summary>
        Task<long> CalculateFileCount(FolderType folderType, CancellationToken cancellationToken);
    }
}
