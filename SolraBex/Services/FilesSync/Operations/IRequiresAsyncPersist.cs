/*
 * Implemented by types whose saving must be awaited. The Task returned by PersistAsync completes
 * with a bool.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public interface IRequiresAsyncPersist
    {
        Task<bool> PersistAsync();
    }
}
