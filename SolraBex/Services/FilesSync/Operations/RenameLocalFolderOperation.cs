/*
 * Moves a local folder by renaming it on the file system and reports itself as a folder transfer.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class RenameLocalFolderOperation : LocalMoveOperation
    {
        private readonly FileSystem.IFileSystem _fileSystem;

        public RenameLocalFolderOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger,
            ICloudDriveScannerService cloudScanner,
            ISyncPathMapper syncPathMapper,
            FileSystem.IFileSystem fileSystem)
            : base(filesSyncDatabase, logger, cloudScanner, syncPathMapper, fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public override SyncTransferType TransferType => SyncTransferType.Folder;

        protected override bool Move(string fromPath, string toPath)
        {
            bool result = _fileSystem.Rename(fromPath, toPath);
            if (result)
            {
                // Subfolder paths in the sync database are updated only after a successful rename,
                // so a failed rename leaves the stored paths as they were.
                FilesSyncDatabase.UpdateSubFolderPathsForMovedParent(fromPath, toPath);
            }

            return result;
        }
    }
}
