/*
 * Where a sync toggle came from, where FromPreferences is the default.
 */
namespace Amazon.CloudDrive.UI
{
    public enum ToggleSyncSource
    {
        FromPreferences,
        FromMenuBar,
        FromSyncFolderChangeEvent
    }
}
