namespace Amazon.CloudDrive.Infrastructure {
    using static Pivots;

    /// <summary>
    /// Interface for the AppUpdateSettings object.
    /// </summary>
    public interface IUpdateSettings {
        /// <summary>
        /// Gets the stub installer url produced by the website
        /// </summary>
        string StubInstallerUrl { get; }

        /// <summary>
        /// Gets install arguments produced by the website
        /// </summary>
        string Arguments { get; }

        /// <summary>
        /// Gets whether an update it ready for the given update settings.
        /// </summary>
        bool UpdateExists { get; }

        /// <summary>
        /// Gets the update check source
        /// </summary>
        Source Source { get; }

        /// <summary>
        /// Gets whether a notification is required at update.  This date is selected on the wbe.
        /// </summary>
        bool NotifyUpdateForSync { get; }

        /// <summary>
        /// Dial Up Value for when the file is extremely large and is throttled.
        /// </summary>
        /// <value>The dial up value.</value>
        int DialUpValue { get; }

        /// <summary>
        /// Gets auto update interval,in seconds
        /// </summary>
        /// <value>The auto update after time in seconds.</value>
        int AutoUpdateAfterTimeInSeconds { get; }
    }
}
