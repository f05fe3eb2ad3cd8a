/*
 * Builds a SetStatusToWaitingOperation for a sync record. The both-rules-null folder conflict rule
 * returns this rule when a folder leaves the selection or its node is deleted.
 */
using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.RuleConflictRules
{
	[NullGuard(ValidationFlags.Arguments | ValidationFlags.ReturnValues)]
  public class SetStatusToWaitingRule : IRule
  {
    private readonly IFilesSyncDatabase _filesSyncDatabase;
    private readonly ILogger _logger;

    public SetStatusToWaitingRule(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
    {
      _filesSyncDatabase = filesSyncDatabase;
      _logger = logger;
    }

    public Operation GetOperation([AllowNull] Node cloudNode, [AllowNull] Node lastSyncNode, [AllowNull] FilesSyncRecord fileSyncRecord)
    {
      // Although the parameter allows null, a record is required here, and null throws
      // ArgumentNullException instead of yielding an operation.
      if (fileSyncRecord == null)
      {
        throw new ArgumentNullException(nameof(fileSyncRecord));
      }

      // The operation gets this rule's database and logger plus the given nodes, either of which
      // may be null.
      return new SetStatusToWaitingOperation(_filesSyncDatabase, _logger)
      {
        CloudNode = cloudNode,
        LastSyncNode = lastSyncNode,
        FileRecord = fileSyncRecord
      };
    }
  }
}
