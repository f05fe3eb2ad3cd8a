using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    /// <summary>
    /// Used by the resolver when a database-sourced record would change its transfer type: the
    /// record only gets the new type (the resolver sets it on the operation) and waits again.
    /// </summary>
    public class FixTransferTypeRule : IRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;

        public FixTransferTypeRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
        {
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Operation GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord)
        {
            return new FixTransferTypeOperation(_filesSyncDatabase, _logger)
            {
                CloudNode = cloudNode,
                LastSyncNode = lastSyncNode,
                FileRecord = fileSyncRecord,
                TransferType = fileSyncRecord?.TransferType ?? SyncTransferType.NonBlocking
            };
        }
    }
}
