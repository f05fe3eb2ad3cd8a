/*
 * The local folder operation that removes the folder with FileSystem.Delete rather than sending it
 * to the trash. Entry counting, the deletion event, record removal and the rescans of cloud
 * parents all come from BaseDeleteLocalFolderOperation. The constructor only repeats null checks
 * on the arguments it passes through.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class DeleteLocalFolderOperation : BaseDeleteLocalFolderOperation
    {
        public DeleteLocalFolderOperation(
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IEventService eventService,
            [NotNull] INodeService nodeService)
            : base(filesSyncDatabase, logger, cloudScanner, fileSystem, eventService, nodeService)
        {
            // The null checks follow the base constructor call, so they run only after the base
            // has already received the same arguments.
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (cloudScanner == null)
            {
                throw new ArgumentNullException("cloudScanner", "[NullGuard] cloudScanner is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }
        }

        /// <summary>
        /// Returns FileSystem.Delete's result as is. The base uses it as InternalRun's success and
        /// as the first condition for publishing SyncLocalFileDeletedEvent.
        /// </summary>
        protected override bool HandleFile(string path)
        {
            return FileSystem.Delete(path);
        }
    }
}
