/*
 * Transfer kind flags with distinct bits, so kinds combine; for example, Upload | Folder = 512 | 4
 * = 516.
 */
namespace Amazon.CloudDrive.Services.FilesSync
{
    using System;

    [Flags]
    public enum SyncTransferType
    {
        Unknown = 0,
        NonBlocking = 1 << 0,
        Delete = 1 << 1,
        Folder = 1 << 2,

        Upload = 1 << 9,
        Download  = 1 << 10
    }
}
