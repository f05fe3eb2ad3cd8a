namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using JetBrains.Annotations;

    /// <summary>
    ///     The clear metadata operation.
    /// </summary>
    public class ClearMetadataOperation : Operation
    {
        private readonly IFilesSyncMetadata _metadata;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="filesSyncDatabase">
        ///     The files sync database.
        /// </param>
        /// <param name="logger">
        ///     The logger.
        /// </param>
        /// <param name="metadata">
        /// The metadata.
        /// </param>
        public ClearMetadataOperation([NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] Serilog.ILogger logger, [NotNull] IFilesSyncMetadata metadata)
            : base(filesSyncDatabase, logger)
        {
            // The base constructor has already received these values. The checks here only make
            // sure that nulls are rejected with a named argument.
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException(nameof(filesSyncDatabase));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            this._metadata = metadata;
        }

        /// <summary>
        /// The persist.
        /// </summary>
        public override bool Persist()
        {
            // Clearing metadata and the NodeId before the base persist means the stored record no
            // longer links to any cloud node.
            this._metadata.Clear(this.FileRecord.LocalPath);
            this.FileRecord.NodeId = null;
            return base.Persist();
        }

        /// <summary>
        /// The internal run.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // There is no file or network work to do. All effects happen in Persist and Complete.
            return Task.FromResult(true);
        }

        /// <summary>
        /// The complete.
        /// </summary>
        /// <param name="isResolved">
        /// The is resolved.
        /// </param>
        /// <param name="operationStatus">
        /// The operation status.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // Complete clears the metadata again, so the link is also removed on this path even if
            // Persist was not reached.
            this._metadata.Clear(this.FileRecord.LocalPath);
            this.FileRecord.NodeId = null;
            // The record is always passed as unresolved, whatever the caller gave, so it gets
            // processed again after its link is cleared.
            return base.Complete(false, out operationStatus);
        }
    }
}
