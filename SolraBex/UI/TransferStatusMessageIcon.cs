/*
 * Icons for transfer status messages, where Waiting is the default.
 */
namespace Amazon.CloudDrive.UI
{
    public enum TransferStatusMessageIcon
    {
        Waiting,
        Transferring,
        Succeeded,
        CompletedWithErrors,
        Canceled
    }
}
