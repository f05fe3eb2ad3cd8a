/*
 * Sends a new version of a local file to an existing cloud node, as an Operation that the base Run
 * drives while it holds an upload slot. Run takes the slot through TryGetSlot and then registers
 * Cancel on the context token. Cancel trips the private token source, and
 * GetInternalCancellationToken hands that source's token to InternalRun. Dispose and Cancel share
 * one lock, and after disposal Run gets an already-canceled token and suspends the record instead
 * of running. ShouldCancelBecauseOfOperation decides whether a clashing operation asks for
 * cancellation, and clears local ids when it does.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class UpdateCloudFileOperation : UploadOperation
    {
        private readonly IFilesSyncStorageService _storageService;
        /// <summary>
        /// Created once per operation and never replaced, so after one Cancel every later token
        /// from GetInternalCancellationToken is already canceled and a repeated Run suspends at
        /// once.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private bool _disposed;
        /// <summary>
        /// Serializes Cancel against Dispose, so _cts.Cancel never runs on a disposed source, which
        /// would throw ObjectDisposedException.
        /// </summary>
        private readonly object _disposeLock;

        public UpdateCloudFileOperation([NotNull] IFilesSyncStorageService storageService,
                                              [NotNull] IFilesSyncDatabase syncDatabase,
                                              [NotNull] ILogger logger,
                                              [NotNull] IFileScannerService fileScanner,
                                              [NotNull] IFastHashService fastHashService,
                                              [NotNull] IAppSettings appSettings,
                                              [NotNull] INodeService nodeService,
                                              [NotNull] IFileSystem fileSystem
        ) : base(syncDatabase, logger, fileScanner, fastHashService, appSettings, nodeService, fileSystem)
        {
            if (storageService == null)
                throw new ArgumentNullException("storageService", "[NullGuard] storageService is null.");

            if (syncDatabase == null)
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");

            if (logger == null)
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");

            if (fileScanner == null)
                throw new ArgumentNullException("fileScanner", "[NullGuard] fileScanner is null.");

            if (fastHashService == null)
                throw new ArgumentNullException("fastHashService", "[NullGuard] fastHashService is null.");

            if (appSettings == null)
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");

            if (nodeService == null)
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");

            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");

            _disposeLock = new object();

            _storageService = storageService;
            _cts = new CancellationTokenSource();
        }

        public override bool CanCancel => true;

        /// <summary>
        /// Fixed to Upload instead of reading FileRecord, so Persist writes Upload into the record
        /// whatever transfer type it held before.
        /// </summary>
        public override SyncTransferType TransferType => SyncTransferType.Upload;

        /// <summary>
        /// Run registers this on the context token, so cancelling the sync context reaches the
        /// token passed to InternalRun; a call after Dispose does nothing.
        /// </summary>
        public override void Cancel()
        {
            lock (_disposeLock)
            {
                if (_disposed)
                    return;

                _cts.Cancel();
            }
        }

        public override void Dispose()
        {
            lock (_disposeLock)
            {
                if (_disposed)
                    return;

                _disposed = true;

                _cts.Dispose();
            }
        }

        /// <summary>
        /// Once disposed, this returns a token that is already canceled, so Run's
        /// ThrowIfCancellationRequested throws and the record goes through Suspend without
        /// InternalRun being called.
        /// </summary>
        protected override CancellationToken GetInternalCancellationToken() => _disposed
                                                                                   ? new CancellationToken(true) :
                                                                                   _cts.Token;

        /// <summary>
        /// Takes an upload slot from the context; when none is free, Run returns CouldNotGetSlot,
        /// and a slot that is handed out is disposed when Run ends.
        /// </summary>
        public override bool TryGetSlot(ISyncContext context, [CanBeNull] out IDisposable slot)
        {
            if (context == null)
                throw new ArgumentNullException("context", "[NullGuard] context is null.");

            return context.TryGetUploadSlot(out slot);
        }

        /// <summary>
        /// Keeps running only when the shared comparer finds both operations equal and both hold
        /// the same CloudNode by ==. In every other case it clears LocalId on each record whose
        /// database reset succeeded and asks for cancellation.
        /// </summary>
        public override bool ShouldCancelBecauseOfOperation(Operation op)
        {
            if (ReferenceEquals(op, null))
                throw new ArgumentNullException("op", "[NullGuard] op is null.");

            if (CompareFileRecordAndFileHashOnOperations.Instance.Equals(this, op) && CloudNode == op.CloudNode)
                return false;

            // The in-memory LocalId is cleared only after ResetLocalId reports true, keeping the
            // object in step with the stored row.
            if (FileRecord != null && FilesSyncDatabase.ResetLocalId(FileRecord))
                FileRecord.LocalId = null;
            if (op.FileRecord != null && FilesSyncDatabase.ResetLocalId(op.FileRecord))
                op.FileRecord.LocalId = null;

            return true;
        }

        /// <summary>
        /// Sets the cloud client properties from the local file, then sends the hashed stream as an
        /// update of the existing CloudNode rather than as a new file.
        /// </summary>
        protected override Task<Node> UploadFile(FileInfo fileInfo,
                                                 HashStream hashStream,
                                                 CancellationToken cancellationToken)
        {
            SetCloudClientProperties(fileInfo);
            return _storageService.UpdateFile(FileRecord, hashStream, CloudNode, cancellationToken);
        }
    }
}
