/*
 * Sync state flags. The values are distinct bits (1, 2, 16, 32, 512, 1024), so they can be
 * combined.
 */
namespace Amazon.CloudDrive.Services.FilesSync
{
    using System;

    [Flags]
    public enum SyncStatus
    {
        None = 0,

        Waiting = 1 << 0,
        Processing = 1 << 1,
        Completing = 1 << 4,

        // Terminal states
        Synced = 32,
        Errored = 512,
        Ignored = 1024
    }
}
