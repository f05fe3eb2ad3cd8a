using System.Collections.Generic;
using System.IO;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Newtonsoft.Json;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Local file system operations used by the client.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Views the file in its respective file explorer (Shows the file in Explorer of Mac EX)
        /// </summary>
        /// <param name="path"></param>
        void ViewInFileBrowser(string path);

        /// <summary>
        /// This function uses the behavior of the FileStream library to check if there is an IO or access permissions issue by trying
        /// to lookup the file, and opening the stream to read bytes.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool HasIOError(string path, out TransferError error);

        /// <summary>
        /// Returns a list of ***absolute paths*** to the directories in the specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string[] GetDirectoryNames(string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories);

        /// <summary>
        /// Returns a list of ***relative paths*** to the directories in the specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="searchPattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        string[] GetDirectories(string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories);

        /// <summary>
        /// Opens the path using the reading stream for the source path.
        ///
        /// If there is an exception during opening the path, it will fail fast here(which could be a common case in the failure analysis).
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Stream OpenRead(string path);

        /// <summary>
        /// Opens the path using the writing stream for the target path for upload.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Stream UploadStream(string path);

        /// <summary>
        /// Opens the path for reading for target path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        Stream DownloadStream(string path, long? length = null);

        Stream OpenFileStream(string path, FileAccess access, FileMode mode, FileShare share, int bufferSize);

        /// <summary>
        /// Iterates through the path and provides the counts of folders and files.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        int Count(string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true, bool excludeHidden = true);

        /// <summary>
        /// Enumerates through the path and provides file system objects.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        IEnumerable<LocalFileSystemObject> Enumerate(string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true, bool excludeHidden = true, string searchPattern = "*");

        /// <summary>
        /// Wraps a single path as a file system object.
        /// </summary>
        LocalFileSystemObject GetPath(string path);

        /// <summary>
        /// </summary>
        /// <param name="shortcutName">Name of the shortcut to create</param>
        /// <param name="shortcutDescription">Short description of what the shortcut points at</param>
        /// <param name="shortcutArguments">Arguments to pass to the shortcut target program</param>
        /// <returns>True if a shortcut was created</returns>
        bool TryCreateShortcut(string shortcutName, string shortcutDescription, string shortcutArguments);

        /// <param name="shortcutName">Name of the shortcut to remove</param>
        void DeleteShortcut(string shortcutName);

        /// <summary>
        /// This function moves a file or folder to the trash and deletes it permanently.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool Delete(string path);

        /// <summary>
        /// Checks whether the path exists.
        /// </summary>
        bool Exists(string path);

        /// <summary>
        /// This function moves a file or folder to the trash so that the user can review and delete it if they want.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool MoveToTrash(string path);

        /// <summary>
        /// Returns whether the move succeeded.
        /// </summary>
        bool Move(string fromPath, string toPath);

        /// <summary>
        /// Returns whether the rename succeeded.
        /// </summary>
        bool Rename(string fromPath, string toPath);

        /// <summary>
        /// This function returns whether a path is too long for the current file system.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool IsPathTooLong(string path);

        /// <summary>
        /// Returns the available free space in the file system in bytes
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        long GetAvailableFreeSpace(string path);

        /// <summary>
        /// Returns whether the path was hidden.
        /// </summary>
        bool HidePath(string path);

        /// <summary>
        /// Get the path root for the path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string GetPathRoot(string path);

        /// <summary>
        /// Get the drive details for the input drive.
        /// </summary>
        /// <param name="drive">Drive (given any path). This is an unsafe operation.</param>
        /// <returns></returns>
        DriveDetails GetDriveDetails(string drive);

        /// <summary>
        /// Expires the drive cache.
        /// </summary>
        /// <param name="drive"></param>
        void ExpireDriveDetails(string drive);

        /// <summary>
        /// System or user paths.
        /// </summary>
        IReadOnlyCollection<string> RestrictedUserPaths { get; }

        /// <summary>
        /// Gets the full user path (UserRoot + user name).
        /// </summary>
        string UserPath { get; }

        /// <summary>
        /// Gets the full desktop path (UserPath + DesktopName).
        /// </summary>
        string DesktopPath { get; }
    }
}
