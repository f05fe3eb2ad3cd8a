/*
 * Moves a local file by renaming it on the file system. The rest of the move handling is inherited
 * from LocalMoveOperation, and Move returns the file system's success flag unchanged.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class RenameLocalFileOperation : LocalMoveOperation
    {
        private readonly FileSystem.IFileSystem _fileSystem;

        public RenameLocalFileOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger,
            ICloudDriveScannerService cloudScanner,
            ISyncPathMapper syncPathMapper,
            FileSystem.IFileSystem fileSystem)
            : base(filesSyncDatabase, logger, cloudScanner, syncPathMapper, fileSystem)
        {
            _fileSystem = fileSystem;
        }

        protected override bool Move(string fromPath, string toPath)
        {
            return _fileSystem.Rename(fromPath, toPath);
        }
    }
}
