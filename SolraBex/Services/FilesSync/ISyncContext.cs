/*
 * Coordinates running sync operations. The Try methods follow the Try pattern and hand back an
 * IDisposable token, which the caller should dispose when its work ends. The slot tokens are
 * marked CanBeNull. Conflict checks can optionally cancel and rescan, and GetRunnableOperations
 * yields work in parallel.
 */
using System;
using System.Threading;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using System.Threading.Tasks;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncContext : IDisposable
    {
        bool TrySetRunning(Operation operation, out IDisposable running);
        bool TryGetDownloadSlot([CanBeNull] out IDisposable downloadSlot);
        bool TryGetUploadSlot([CanBeNull] out IDisposable uploadSlot);
        Task<bool> IsResolved(Operation operation, CancellationToken cancellationToken);
        bool IsInConflictWithRunningOperation(Operation operation, bool cancelAndRescanOnConflict = false);
        IParallelEnumerator<RunnableOperation> GetRunnableOperations();
    }
}
