namespace Amazon.CloudDrive.Infrastructure.State {
    using Amazon.CloudDrive.Infrastructure.State.Transfer;

    /// <summary>
    /// Container for global states.
    /// </summary>
    public interface IAppState {
        /// <summary>
        /// Gets the global backup transfer state.
        /// </summary>
        IGlobalBackupTransferState BackupTransferState { get; }

        /// <summary>
        /// Gets the global sync transfer state.
        /// </summary>
        IGlobalSyncTransferState SyncTransferState { get; }

        /// <summary>
        /// Gets the global download transfer state.
        /// </summary>
        IGlobalDownloadTransferState DownloadTransferState { get; }
    }
}
