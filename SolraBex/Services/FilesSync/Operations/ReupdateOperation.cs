/*
 * Runs a cloud file update through the inherited UpdateCloudFileOperation steps, with one change:
 * once the inherited upload returns a node, the record's retry reason is reset to None. The
 * constructor passes its eight services to the base class and then null-checks them. This class
 * adds no other use of those services.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// An update upload that also clears the record's retry reason once the upload returns.
    /// </summary>
    public class ReupdateOperation : UpdateCloudFileOperation
    {
        /// <summary>
        /// Every argument reaches the base constructor first, so a null may already fail there
        /// before the guards below run.
        /// </summary>
        public ReupdateOperation(
            [NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFastHashService fastHashService,
            [NotNull] IAppSettings appSettings,
            [NotNull] INodeService nodeService,
            [NotNull] IFileSystem fileSystem
            )
            : base(storageService, syncDatabase, logger, fileScanner, fastHashService, appSettings, nodeService, fileSystem)
        {
            // The guards follow the parameter order, so when several arguments are null, the first
            // one in that order is reported in the ArgumentNullException.
            if (storageService == null)
            {
                throw new ArgumentNullException("storageService", "[NullGuard] storageService is null.");
            }

            if (syncDatabase == null)
            {
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (fileScanner == null)
            {
                throw new ArgumentNullException("fileScanner", "[NullGuard] fileScanner is null.");
            }

            if (fastHashService == null)
            {
                throw new ArgumentNullException("fastHashService", "[NullGuard] fastHashService is null.");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }
        }

        /// <summary>
        /// The retry reason is cleared only after base.UploadFile returns. If the upload throws,
        /// the reason is kept for the next retry.
        /// </summary>
        protected override async Task<Node> UploadFile(
            System.IO.FileInfo fileInfo, HashStream hashStream,
            CancellationToken cancellationToken
        )
        {
            // ConfigureAwait(false) lets the rest of the method resume on any thread, since the
            // two steps after the await need no captured context.
            var node = await base.UploadFile(fileInfo, hashStream, cancellationToken).ConfigureAwait(false);

            // This sets the value only on the in-memory record and makes no database call itself.
            FileRecord.RetryReason = RetryReason.None;

            // The node from the base upload is returned unchanged, so callers get the same result
            // as from a plain update.
            return node;
        }
    }
}
