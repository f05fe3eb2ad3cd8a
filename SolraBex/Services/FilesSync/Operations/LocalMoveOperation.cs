/*
 * Base for operations that move an existing local file or folder to the path its cloud node now
 * maps to. InternalRun reads the old path from the record and the new path from the mapper. An old
 * path whose type cannot be determined ends in a fallback exception. A missing destination parent
 * ends in false. Otherwise the subclass's Move does the move, and the record takes the new path
 * only when that move succeeded.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public abstract class LocalMoveOperation : LocalOperation
    {
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IFileSystem _fileSystem;

        protected LocalMoveOperation(IFilesSyncDatabase filesSyncDatabase,
                                     ILogger logger,
                                     ICloudDriveScannerService cloudScanner,
                                     ISyncPathMapper syncPathMapper,
                                     IFileSystem fileSystem)
            : base(filesSyncDatabase, logger, cloudScanner)
        {
            _syncPathMapper = syncPathMapper;
            _fileSystem = fileSystem;
        }

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            string oldPath = FileRecord.LocalPath;
            string newPath = await _syncPathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);

            var targetTypeResponse = _fileSystem.GetPath(path: oldPath);
            // An unknown target type throws FallbackToCreateDeleteException, with a health metric
            // recorded, instead of returning false.
            if (targetTypeResponse.TargetType == TargetType.Unknown)
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.FallbackToCreateUpdateDelete, 1, null, Serilog.Events.LogEventLevel.Information);
                Log.Error($"Failed to move file/folder with old path {oldPath}, new path {newPath}, nodeId {CloudNode.NodeId}, targetTypeUnknownReason {targetTypeResponse.UnknownReason}");
                throw new FallbackToCreateDeleteException($"Failed to move file/folder with old path {oldPath}, new path {newPath}, nodeId {CloudNode.NodeId}, targetTypeUnknownReason {targetTypeResponse.UnknownReason}");
            }

            var fileInfo = new FileInfo(newPath);
            // The new path's parent directory must already exist; until it does, nothing is moved
            // and false is returned.
            if (fileInfo.Directory == null || !fileInfo.Directory.Exists)
            {
                Log.Information("Canceling operation as parent directory is not created yet " + CloudNode?.NodeId);
                return false;
            }

            try
            {
                bool succeeded = Move(oldPath, newPath);
                if (!succeeded)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to move file/folder with old path " + oldPath + ", new path " + newPath + ", nodeId " + CloudNode.NodeId);
                return false;
            }

            FileRecord.SetPath(newPath);
            return true;
        }

        /// <summary>
        /// Subclasses move the item and return false when the move did not happen; returning true
        /// lets the record take the new path.
        /// </summary>
        protected abstract bool Move(string fromPath, string toPath);
    }
}
