/*
 * An operation built on SetStatusToWaitingOperation that writes the value of TransferType into the
 * record's stored transfer type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class FixTransferTypeOperation : SetStatusToWaitingOperation
    {
        public FixTransferTypeOperation(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }
        }

        /// <summary>
        /// Must be set before the run; otherwise the enum's zero value is written.
        /// </summary>
        public SyncTransferType TransferType { get; set; }

        #region Running

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // Reports success once the update call returns.
            FilesSyncDatabase.UpdateTransferType(FileRecord, TransferType);
            return Task.FromResult<bool>(true);
        }

        #endregion
    }
}
