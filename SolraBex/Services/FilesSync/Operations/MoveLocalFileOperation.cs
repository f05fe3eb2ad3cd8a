/*
 * Moves a single local file by handing both paths to the injected file system. The base class
 * supplies the path mapping, the parent-directory check and the record update. This class keeps
 * its own reference to the file system so that Move can call it, and it rejects null dependencies.
 */
using System;
using Serilog;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class MoveLocalFileOperation : LocalMoveOperation
    {
        private readonly IFileSystem _fileSystem;

        public MoveLocalFileOperation(IFilesSyncDatabase filesSyncDatabase,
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

        /// <summary>
        /// The file system's result is returned as is; false makes the base run return false and
        /// keep the record's old path.
        /// </summary>
        protected override bool Move(string fromPath, string toPath)
        {
            return _fileSystem.Move(fromPath, toPath);
        }
    }
}
