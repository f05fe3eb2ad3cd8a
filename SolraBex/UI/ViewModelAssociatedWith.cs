/*
 * Feature a view model belongs to, where Sync is 0 and therefore the default.
 */
using Amazon.CloudDrive.UI.ActivityWindow;

namespace Amazon.CloudDrive.UI
{
    public enum ViewModelAssociatedWith
    {
        Sync,
        Downloader,
        Backup
    }
}
