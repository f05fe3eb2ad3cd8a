/*
 * Filters for the transfer list, where All is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI
{
    public enum TransferItemFilter
    {
        All,
        Waiting,
        Processing,
        Completed,
        Canceled,
        Failed,
        Syncing,
        Skipped
    }
}
