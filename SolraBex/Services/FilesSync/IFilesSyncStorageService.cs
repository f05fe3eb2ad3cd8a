/*
 * Performs the cloud-side storage calls for sync records: creating folders, uploading new files,
 * updating existing ones, and renaming, moving or trashing nodes. Every call is async and returns
 * the resulting cloud Node.
 */
using System.Net.Http;
using System.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.Stats;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Newtonsoft.Json;
using Node = Amazon.CloudDrive.Services.CloudDrive.Model.Node;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFilesSyncStorageService
    {
        Task<Node> CreateFolder(FilesSyncRecord file);

        /// <summary>
        /// conflictResolution defaults to CloudDriveConflictResolution.RenameExisting and
        /// throwOnIgnored to false.
        /// </summary>
        Task<Node> UploadFile(FilesSyncRecord record, HashStream stream, CancellationToken cancellationToken,
            CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.RenameExisting,
            bool throwOnIgnored = false);

        /// <summary>
        /// Unlike UploadFile, UpdateFile needs the original node and takes no conflict-resolution
        /// choice.
        /// </summary>
        Task<Node> UpdateFile(FilesSyncRecord record, HashStream stream, Node originalNode,
            CancellationToken cancellationToken, bool throwOnIgnored = false);

        Task<Node> RenameNode(Node node, string name, CloudDriveConflictResolution conflictResolution);
        /// <summary>
        /// All three ids are strings in the order fromNodeId, toNodeId, nodeId, so the compiler
        /// will not catch a swapped order.
        /// </summary>
        Task<Node> MoveNode(string fromNodeId, string toNodeId, string nodeId, CloudDriveConflictResolution cloudDriveConflictResolution);
        Task<Node> TrashNode(Node node);
    }
}
