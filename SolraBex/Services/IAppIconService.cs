namespace Amazon.CloudDrive.Services {
    using Infrastructure;

    /// <summary>
    /// Provider for app icon, tray icon and balloon.
    /// </summary>
    public interface IAppIconService {
        /// <summary>
        /// Initialize the app icon service.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Switch app icon based on un/registered state.
        /// </summary>
        void SwitchMode(AppMode mode);

        /// <summary>
        /// Show the app icon status window.
        /// </summary>
        void ShowStatusWindow();

        /// <summary>
        /// Show the tray icon balloon tip.
        /// </summary>
        void ShowBalloonTip(string title, string message, int timeout = 7000);
    }
}
