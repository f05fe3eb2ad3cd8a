namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// The different pages the user can view.
    /// </summary>
    public enum Screen
    {
        /// <summary>
        /// Home is the zero value, so an unset Screen reads as Home.
        /// </summary>
        Home,
        Backup,
        Restore,
        Sync,
        ThisDay
    }
}
