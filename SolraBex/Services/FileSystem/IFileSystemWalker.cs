/*
 * Walks a directory tree from a root path, with an optional array of ignored paths, and offers two
 * ways to get the WalkedFileSystemObject items. WalkAsync returns a BlockingCollection that
 * consumers can take from while items are still being added. Walk returns a Task with the whole
 * result.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IFileSystemWalker
    {
        BlockingCollection<WalkedFileSystemObject> WalkAsync(string path, string[] ignoredPaths = null, int? capacity = null,
            CancellationToken cancellationToken = default);

        Task<System.Collections.Generic.IEnumerable<WalkedFileSystemObject>> Walk(string path, string[] ignoredPaths = null,
            CancellationToken cancellationToken = default);
    }
}
