namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    /// <summary>
    /// Global transfer state of manual downloads.
    /// </summary>
    public interface IGlobalDownloadTransferState : IGlobalTransferState {
    }
}
