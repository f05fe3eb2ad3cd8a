namespace Amazon.CloudDrive.Helpers {
    using System.IO;
    using Amazon.CloudDrive.Services.FileSystem.Model;

    /// <summary>
    /// Indicates whether the given path is filtered by the filtering rules.
    /// </summary>
    public interface IFileSystemFilter {
        /// <summary>
        /// Returns true if the given filename is ignored
        /// </summary>
        bool IsIgnored(string path, bool allowEdits = false);

        /// <summary>
        /// Returns true if the given filename is ignored
        /// </summary>
        bool IsIgnored(LocalFileSystemObject i, bool allowEdits = false);

        /// <summary>
        /// Returns true if the given filename is ignored
        /// </summary>
        bool IsIgnored(string path, FileAttributes attributes, bool allowEdits = false);

        /// <summary>
        /// Returns true if the given filepath is hidden
        /// </summary>
        bool IsHidden(string path, bool ignoreCustomerSettings = false);

        /// <summary>
        /// Returns true if the given filepath is hidden
        /// </summary>
        bool IsHidden(LocalFileSystemObject i, bool ignoreCustomerSettings = false);

        /// <summary>
        /// Returns true if the given filepath is hidden
        /// </summary>
        bool IsHidden(string path, FileAttributes attributes, bool ignoreCustomerSettings = false);

        /// <summary>
        /// Returns true if the file is one of the junk files supported currently filtered by the consumer (e.g. .DS_Store, Thumbs.db, etc)
        /// </summary>
        bool IsJunkFile(string path);

        /// <summary>
        /// Returns true if the folder passed is empty from the eyes of the consumer (e.g. has only system hidden files like .DS_Store or Thumbs.db)
        /// </summary>
        bool IsFolderEmpty(string path);

        /// <summary>
        /// Returns true if the file is one of the temporary files supported by devices (e.g. Apple tmpXXXXXX)
        /// </summary>
        bool IsTemporaryFile(string path);
    }
}
