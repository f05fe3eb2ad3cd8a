using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Uploads backup records and ensures their remote folder chain exists.
    /// </summary>
    public interface IBackupStorageService
    {
        /// <summary>
        /// Upload the item to the cloud based on the settings.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<Amazon.CloudDrive.Services.ManualUpload.UploadResult> Upload(UploadRecord record, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Finds out if any of the directories found to upload into already exists, if so then reuse.
        /// If new directories are found to create before uploading then this method ensures they are
        /// created, reused or fails.
        /// Returns the last ancestor folder.
        /// </summary>
        /// <param name="fso"></param>
        /// <returns></returns>
        Task<Node> GetOrCreateLastAncestor(IFileSystemObject fso);
    }
}
