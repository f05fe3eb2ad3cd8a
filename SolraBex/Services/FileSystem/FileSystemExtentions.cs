/*
 * Adds an IFileSystem delete that logs any thrown exception as a warning and returns false, so
 * cleanup needs no exception handling.
 */
using System;
using NullGuard;

#pragma warning disable 1591

namespace Amazon.CloudDrive.Services.FileSystem
{
    public static class FileSystemExtentions
    {
        public static bool TryDelete(this IFileSystem fileSystem, string path)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            // Null arguments throw above, outside this try, so only the delete's own failures
            // become false.
            try
            {
                return fileSystem.Delete(path);
            }
            catch (Exception e)
            {
                App.Logger.Warning(e, "failed to delete {tempPath}", path);
                return false;
            }
        }
    }
}
