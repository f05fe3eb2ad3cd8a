/*
 * Groups the app-wide backup, download and sync transfer states into one IAppState object, so a
 * consumer needs only one injected dependency to reach all three.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.State
{
    /// <summary>
    /// NullGuard also weaves argument checks into non-public members; the explicit checks in the
    /// constructor throw with the same parameter names.
    /// </summary>
    [NullGuard(ValidationFlags.Arguments | ValidationFlags.NonPublic)]
    public sealed class AppState : IAppState
    {
        public AppState(IGlobalBackupTransferState globalBackupTransferState,
                        IGlobalDownloadTransferState globalDownloadTransferState,
                        IGlobalSyncTransferState globalSyncTransferState)
        {
            if (globalBackupTransferState == null)
            {
                throw new ArgumentNullException(nameof(globalBackupTransferState));
            }

            if (globalDownloadTransferState == null)
            {
                throw new ArgumentNullException(nameof(globalDownloadTransferState));
            }

            if (globalSyncTransferState == null)
            {
                throw new ArgumentNullException(nameof(globalSyncTransferState));
            }

            // Assigned only here; the getter-only properties cannot be reassigned, so every
            // consumer shares these three instances.
            BackupTransferState = globalBackupTransferState;
            DownloadTransferState = globalDownloadTransferState;
            SyncTransferState = globalSyncTransferState;
        }

        public IGlobalBackupTransferState BackupTransferState { get; }

        public IGlobalDownloadTransferState DownloadTransferState { get; }

        public IGlobalSyncTransferState SyncTransferState { get; }
    }
}
