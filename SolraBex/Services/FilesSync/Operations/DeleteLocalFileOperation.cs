/*
 * Concrete local delete that removes the file outright. The constructor passes its dependencies to
 * the base and then throws ArgumentNullException for any null one. HandleFile hands the path to
 * the file system's Delete, whose boolean result becomes the base class's run result and gates its
 * deletion event.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System;
    using Database;
    using Events;
    using FileSystem;
    using Serilog;

    public class DeleteLocalFileOperation : BaseDeleteLocalFileOperation
    {
        public DeleteLocalFileOperation(IFilesSyncDatabase filesSyncDatabase,
            ILogger logger,
            ICloudDriveScannerService cloudScanner,
            IFileSystem fileSystem,
            IEventService eventService, INodeService nodeService)
            : base(filesSyncDatabase, logger, cloudScanner, fileSystem, eventService, nodeService)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (cloudScanner == null) throw new ArgumentNullException(nameof(cloudScanner));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
        }

        protected override bool HandleFile(string path)
        {
            return FileSystem.Delete(path);
        }
    }
}
