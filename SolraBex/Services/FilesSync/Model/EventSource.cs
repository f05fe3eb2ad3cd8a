/*
 * Flags for where an event came from. Each specific source includes its group bit; for example,
 * FileSystemWalker = 1 | 2 = 3, so HasFlag(FileSystem) matches it. HasFlag(Unknown) is true for
 * any value, because Unknown is 0.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    using System;

    [Flags]
    public enum EventSource
    {
        Unknown = 0,

        FileSystem = 1,
        FileSystemWalker = FileSystem | 2,
        FileSystemWatcher = FileSystem | 4,

        CloudDrive = 32,
        CloudDriveScanner = CloudDrive | 64,
        CloudDriveWatcher = CloudDrive | 128,

        SyncEngine = 1024,
        Database = SyncEngine | 2048,
        OperationFinished = SyncEngine | 4096
    }
}
