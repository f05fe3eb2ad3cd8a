namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    ///     Interface for the class responsible for handling the User Settings TurnOnSync
    /// </summary>
    public interface IAppModeHandler {
        /// <summary>
        ///     Turn the sync mode on.  This will also start the backup mode if it isn't already running as well.
        /// </summary>
        void EnableSync();

        /// <summary>
        ///     Turn the sync mode off if it's running.  This will NOT stop the backup mode if it is running.
        ///     If you want to turn everything off, turn off sync and backup individually
        /// </summary>
        void DisableSync();

        /// <summary>
        ///     Returns true if the sync mode is on/
        /// </summary>
        bool IsSyncModeOn { get; }
    }
}
