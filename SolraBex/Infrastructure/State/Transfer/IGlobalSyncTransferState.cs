namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    /// <summary>
    /// Global transfer state of the sync folder.
    /// </summary>
    public interface IGlobalSyncTransferState : IGlobalTransferState {
    }
}
