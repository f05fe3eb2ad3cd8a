/*
 * Moves a local folder through the injected file system and, after a successful move, updates the
 * database paths of the records beneath it. The base class supplies the path mapping, the
 * parent-directory check and the update of the folder's own record. TransferType reports Folder,
 * and null dependencies are rejected.
 */
using System;
using Serilog;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class MoveLocalFolderOperation : LocalMoveOperation
    {
        private readonly IFileSystem _fileSystem;

        public MoveLocalFolderOperation(IFilesSyncDatabase filesSyncDatabase,
                                        ILogger logger,
                                        ICloudDriveScannerService cloudScanner,
                                        ISyncPathMapper syncPathMapper,
                                        IFileSystem fileSystem)
            : base(filesSyncDatabase, logger, cloudScanner, syncPathMapper, fileSystem)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException(nameof(filesSyncDatabase));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (cloudScanner == null)
            {
                throw new ArgumentNullException(nameof(cloudScanner));
            }
            if (syncPathMapper == null)
            {
                throw new ArgumentNullException(nameof(syncPathMapper));
            }
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            _fileSystem = fileSystem;
        }

        public override SyncTransferType TransferType => SyncTransferType.Folder;

        /// <summary>
        /// The folder is moved first; sub-folder paths in the database are updated only when the
        /// move reports success.
        /// </summary>
        protected override bool Move(string fromPath, string toPath)
        {
            var success = _fileSystem.Move(fromPath, toPath);
            if (success)
            {
                // The old and new folder paths are passed to UpdateSubFolderPathsForMovedParent;
                // its result does not affect the value returned.
                FilesSyncDatabase.UpdateSubFolderPathsForMovedParent(fromPath, toPath);
            }

            return success;
        }
    }
}
