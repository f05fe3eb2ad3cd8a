/*
 * Lets an enumerator say whether it handles a root path, and lists that root's top-level items
 * asynchronously.
 */
using Amazon.CloudDrive.Services.FileSystem.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IFileSystemEnumerator
    {
        bool CanHandlePath(string rootPath);

        Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath);
    }
}
