/*
 * Reuses the download path of DownloadFileOperation, asking it to replace the local file. It also
 * decides whether another operation on the same file cancels this one. The base Run calls
 * InternalRun: true sets LastSynced and lets the context's IsResolved check choose Synced or
 * Waiting, while false or an exception goes through Suspend.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Refreshes a local file from its changed cloud node by downloading over it.
    /// </summary>
    public class UpdateLocalFileOperation : DownloadFileOperation
    {
        /// <summary>
        /// Every dependency goes unchanged to the base constructor. A null one throws
        /// ArgumentNullException naming that parameter.
        /// </summary>
        public UpdateLocalFileOperation([NotNull] IFilesSyncDatabase syncDatabase,
                                              [NotNull] ISyncPathMapper pathMapper,
                                              [NotNull] IAppSettings appSettings,
                                              [NotNull] ILogger logger,
                                              [NotNull] ICloudDriveScannerService cloudScanner,
                                              [NotNull] INodeService nodeService,
                                              [NotNull] IFileSystem fileSystem,
                                              [NotNull] IFilesSyncMetadata fileSyncMetadata,
                                              [NotNull] ParallelDownloadManager downloadManager
        ) : base(syncDatabase, pathMapper, appSettings, logger, cloudScanner, nodeService, fileSystem, fileSyncMetadata, downloadManager)
        {
            if (syncDatabase == null)
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");

            if (pathMapper == null)
                throw new ArgumentNullException("pathMapper", "[NullGuard] pathMapper is null.");

            if (appSettings == null)
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");

            if (logger == null)
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");

            if (cloudScanner == null)
                throw new ArgumentNullException("cloudScanner", "[NullGuard] cloudScanner is null.");

            if (nodeService == null)
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");

            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");

            if (fileSyncMetadata == null)
                throw new ArgumentNullException("fileSyncMetadata", "[NullGuard] fileSyncMetadata is null.");

            if (downloadManager == null)
                throw new ArgumentNullException("downloadManager", "[NullGuard] downloadManager is null.");
        }

        /// <summary>
        /// This operation keeps running only when the comparer finds the same record and hash on
        /// both operations and the two CloudNode values compare equal with ==. For example, the
        /// same record and hash but a different target node still cancels it.
        /// </summary>
        public override bool ShouldCancelBecauseOfOperation(Operation op)
        {
            // A null operation throws instead of counting as a mismatch.
            if (ReferenceEquals(op, null))
                throw new ArgumentNullException("op", "[NullGuard] op is null.");

            // Unlike the upload operations, no local ids are reset before cancelling.
            if (CompareFileRecordAndFileHashOnOperations.Instance.Equals(this, op) && CloudNode == op.CloudNode)
                return false;

            // Every other operation cancels this one, including UpdateFileSystemInfoOperation,
            // which UploadFileOperation exempts.
            return true;
        }

        /// <summary>
        /// The token comes from GetInternalCancellationToken in Run, not from the context token.
        /// </summary>
        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // updateCloudNodeFile tells the shared download path that this replaces an existing
            // local file.
            return DownloadFile(cancellationToken, replace: true);
        }
    }
}
