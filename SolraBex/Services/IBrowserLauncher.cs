namespace Amazon.CloudDrive.Services {
    /// <summary>
    /// Service to launch the users default browser
    /// </summary>
    public interface IBrowserLauncher {
        /// <summary>
        /// Opens the Url in the default browser.
        /// </summary>
        void LaunchUrl(string url);
    }
}
