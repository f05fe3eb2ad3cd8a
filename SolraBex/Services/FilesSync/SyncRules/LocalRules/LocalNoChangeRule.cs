/*
 * Decides that a local item needs no work, passing null to the base constructor where the other
 * local rule passes an operation. IsMatch answers synchronously and touches the disk only once a
 * record with a local path is present.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;

using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class LocalNoChangeRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;

        public LocalNoChangeRule(
            [NotNull] IFileSystem fileSystem)
            : base(null)
        {
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            bool fileDoesntExistLocally = fileSyncRecord == null;
            // A missing record, or a record without a local path, always matches.
            if (fileDoesntExistLocally || fileSyncRecord.LocalPath == null)
            {
                return Task.FromResult(true);
            }
            
            if (_fileSystem.Exists(fileSyncRecord.LocalPath))
            {
                return Task.FromResult(false);
            }
            
            bool cloudNodeDeleted = cloudNode != null && (cloudNode.Status == "AVAILABLE" || cloudNode.Status == "PENDING");
            
            // Example: local file gone, cloud node AVAILABLE and LastSynced null gives true; the
            // same with LastSynced set, with no cloud node, or with any other status gives false.
            return Task.FromResult(cloudNodeDeleted && fileSyncRecord.LastSynced == null);
        }
    }
}
