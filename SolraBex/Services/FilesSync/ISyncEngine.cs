/*
 * Starts syncing and reports through IsSyncing whether a sync is under way.
 */
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncEngine
    {
        bool IsSyncing { get; }
        void StartSync();
    }
}
