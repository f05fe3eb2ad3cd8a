/*
 * Flags for a node's cloud sync state. The combined members are unions of bits; for example,
 * NotSelectedAndUnsynced = 1024 | 1 = 1025, so HasFlag(Unsynced) is true for it.
 */
namespace Amazon.CloudDrive.Services.FilesSync
{
    using System;

    [Flags]
    public enum CloudStatus
    {
        None = 0,
        Unsynced = 1,
        ColdBoot = 2,
        Synced = 32,
        NotSelected = 1024,
        NotSelectedAndUnsynced = NotSelected | Unsynced,
        NotSelectedAndSynced = NotSelected | Synced
    }
}
