/*
 * Hands out a DoNothingOperation carrying the database, the logger and the node, last synced node
 * and record it concerns. It has no match test, unlike the operation rules, and builds a new,
 * non-null operation on every call.
 */
using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    /// <summary>The resolver's last resort: always gives an operation, one that changes nothing.</summary>
    public class DoNothingRule : IRule
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;

        public DoNothingRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
        {
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Operation GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord)
        {
            return new DoNothingOperation(_filesSyncDatabase, _logger) { CloudNode = cloudNode, LastSyncNode = lastSyncNode, FileRecord = fileSyncRecord };
        }
    }
}
