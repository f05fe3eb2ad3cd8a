/*
 * Base for operations that bring cloud items onto the local disk; it holds the path mapper and
 * file system that subclasses use. CreateFileRecord turns a node into a new Waiting, Unsynced
 * record at the node's mapped local path. IsParentPresent checks the parent directory and, when it
 * is missing, makes sure each ancestor node has a record and that ancestors missing from disk are
 * waiting again. CanRun uses that check as its gate, and SetFileSystemDates copies the node's
 * dates onto the created item.
 */
using System;
using System.IO;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public abstract class DownloadOperation : LocalOperation
    {
        private readonly ILogger _logger;
        private readonly INodeService _nodeService;

        protected DownloadOperation(IFilesSyncDatabase filesSyncDatabase,
                                    ILogger logger,
                                    ICloudDriveScannerService cloudScanner,
                                    ISyncPathMapper pathMapper,
                                    INodeService nodeService,
                                    IFileSystem fileSystem)
            : base(filesSyncDatabase, logger, cloudScanner)
        {
            _logger = logger;
            PathMapper = pathMapper;
            _nodeService = nodeService;
            FileSystem = fileSystem;
        }

        protected ISyncPathMapper PathMapper { get; }

        public IFileSystem FileSystem { get; }

        /// <summary>
        /// The record is only built here; the caller decides when it is saved. Kind "FILE" gives
        /// File and any other kind gives Folder, and a node without content properties gets size 0.
        /// </summary>
        protected async Task<FilesSyncRecord> CreateFileRecord(Node node, SyncTransferType transferType)
        {
            string localPath = await PathMapper.GetLocalPath(node).ConfigureAwait(false);

            var path = localPath;

            var record = new FilesSyncRecord
            {
                Status = SyncStatus.Waiting,
                NodeId = node.NodeId,
                TransferType = transferType,
                CloudStatus = CloudStatus.Unsynced,
                CreatedDate = NodeHelper.GetCreationDate(node),
                ModifiedDate = NodeHelper.GetModificationDate(node),
                TargetType = node.Kind == "FILE" ? TargetType.File : TargetType.Folder,
                Size = node.ContentProperties?.Size ?? 0
            };

            record.SetPath(path);

            return record;
        }

        /// <summary>
        /// Returns true only when the parent directory exists. Every other path, including an
        /// exception, returns false, after trying to queue work that will create the missing
        /// ancestors.
        /// </summary>
        protected async Task<bool> IsParentPresent(Node node, string parentPath)
        {
            try
            {
                if (Directory.Exists(parentPath))
                {
                    return true;
                }

                App.AddHealthMetric(HealthMetrics.SyncEngine.SkippingOperationAsParentFolderMissing, 1, null, Serilog.Events.LogEventLevel.Information);
                Log.Warning($"cancelling because parent folder not created for node '{node.NodeId}' and '{parentPath}'");

                // Ancestors come from the local database, and from the network only when the
                // database lacks them.
                var parentsNodeList = await _nodeService.GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                foreach (PathNode pathNode in parentsNodeList)
                {
                    FilesSyncRecord file = FilesSyncDatabase.GetFileByNodeId(pathNode.NodeId);
                    // An ancestor with no record gets a new Folder record that is saved as
                    // Waiting, so it will be downloaded on its own.
                    if (file == null)
                    {
                        var filesSyncRecord = await CreateFileRecord(pathNode.Node, SyncTransferType.Folder).ConfigureAwait(false);

                        try
                        {
                            FilesSyncDatabase.SaveFile(filesSyncRecord, null);
                        }
                        catch(UniqueConstraintViolationException ex)
                        {
                            App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.AttemptedFix, 1, ex.Message, Serilog.Events.LogEventLevel.Information);
                        }
                        continue;
                    }

                    // Known ancestors that are missing on disk are set back to Waiting with errors
                    // cleared; ancestors in the Errored state are left alone.
                    if (file.Status != SyncStatus.Errored && !FileSystem.Exists(file.LocalPath))
                    {
                        FilesSyncDatabase.UpdateStatus(file, SyncStatus.Waiting, DateTimeOffset.Now, TransferError.None, RetryReason.None);
                    }
                }
                // False even after the repairs, because the ancestors still have to be created
                // before this item can proceed.
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Couldn't ensure parent records are present.");
                return false;
            }
        }

        /// <summary>
        /// Each timestamp is written in its own try block, so one failed write does not stop the
        /// others; failures are only logged at Information level.
        /// </summary>
        protected void SetFileSystemDates(FileSystemInfo fileInfo)
        {
            string path = fileInfo.FullName;

            // write time attributes to file
            try
            {
                fileInfo.CreationTimeUtc = NodeHelper.GetCreationDate(CloudNode).UtcDateTime;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, "failed to write creation time ({time}) to {path}", NodeHelper.GetCreationDate(CloudNode), path);
            }
            try
            {
                fileInfo.LastWriteTimeUtc = NodeHelper.GetModificationDate(CloudNode).UtcDateTime;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, "failed to write modified time ({time}) to {path}", NodeHelper.GetModificationDate(CloudNode), path);
            }
            try
            {
                fileInfo.LastAccessTimeUtc = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                _logger.Information(ex, "failed to write last access time ({time}) to {path}", DateTime.UtcNow, path);
            }
        }

        /// <summary>
        /// A null context throws. The check reads FileRecord.LocalParentPath, so FileRecord must be
        /// set before CanRun is called.
        /// </summary>
        public override async Task<bool> CanRun(ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            string path = FileRecord.LocalParentPath;
            if (!await IsParentPresent(CloudNode, path).ConfigureAwait(false))
            {
                return false;
            }

            return true;
        }
    }
}
