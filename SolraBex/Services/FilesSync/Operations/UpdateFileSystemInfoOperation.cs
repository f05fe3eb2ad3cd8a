/*
 * Refreshes the file system information stored for a record from its current local path and
 * transfers nothing: InternalRun succeeds at once. Persist and Complete both read the path through
 * GetPath. When GetPath returns an object, they write it to the database with
 * UpdateFileSystemInfo.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class UpdateFileSystemInfoOperation : Operation
    {
        [NotNull] private readonly IFileSystem _fileSystem;

        public UpdateFileSystemInfoOperation(
            [NotNull] IFileSystem fileSystem,
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger)
            : base(filesSyncDatabase, logger)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            _fileSystem = fileSystem;
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(result: true);
        }

        public override bool Persist()
        {
            var lfo = _fileSystem.GetPath(FileRecord.LocalPath);
            // A null from GetPath makes Persist return false without touching the database.
            if (lfo != null)
            {
                return FilesSyncDatabase.UpdateFileSystemInfo(FileRecord, lfo);
            }

            return false;
        }

        /// <summary>
        /// Only folder records opt out of the conflicting-operation check.
        /// </summary>
        public override bool IgnoreConflictingOperationCheck => FileRecord.TargetType == TargetType.Folder;

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;

            // Unlike in Persist, a null GetPath result here is not a failure: the status stays
            // Completed and the base still runs.
            var lfo = _fileSystem.GetPath(FileRecord.LocalPath);
            if (lfo != null)
            {
                var res = FilesSyncDatabase.UpdateFileSystemInfo(FileRecord, lfo);
                if (!res)
                {
                    operationStatus = OperationStatus.Failed;
                }
            }

            // A Failed status set above is kept over whatever the base class sets through out.
            var failed = operationStatus == OperationStatus.Failed;
            // The return value comes only from the base, so a failed database update changes the
            // status but not the result.
            var result = base.Complete(isResolved: isResolved, operationStatus: out operationStatus);
            if (failed)
            {
                operationStatus = OperationStatus.Failed;
            }

            return result;
         }
    }
}
