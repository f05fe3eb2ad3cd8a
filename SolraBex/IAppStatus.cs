/*
 * Reports the application's aggregated state: error count, quota, network and service
 * availability, sign-in, cold boot, syncing, transfer and sync-enabled flags, unread notifications
 * and the workers state machine.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Infrastructure.State.Workers;

namespace Amazon.CloudDrive
{
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
    public interface IAppStatus
    {
        /// <summary>
        /// Changed emits IAppStatus values, so subscribers can read the current flags straight from
        /// each emitted object.
        /// </summary>
        IObservable<IAppStatus> Changed { get; }

        void UpdateStatus();

        int TotalErroredCount { get; }

        bool IsCustomerOverQuota { get; }

        bool IsNetworkAvailable { get; }

        bool IsServiceAvailable { get; }

        bool IsCustomerSignedIn { get; }

        bool IsColdBooting { get; }

        bool IsSyncing { get; }
        bool IsTransferring { get; }

        bool IsSyncEnabled { get; }
        bool HasUnreadNotifications { get; }

        IWorkersStateMachine WorkersStateMachine { get; }
    }
}
