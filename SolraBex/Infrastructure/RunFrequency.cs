namespace Amazon.CloudDrive.Infrastructure {
    /// <summary>
    /// Used to indicate frequency of running a certain logic.
    /// </summary>
    public enum RunFrequency {
        /// <summary>
        /// To be used when some logic need to run only once in the app's lifetime and stored if needed
        /// </summary>
        FirstTime,

        /// <summary>
        /// Run the logic every time code reaches that point.
        /// </summary>
        Always
    }
}
