namespace Amazon.CloudDrive.Infrastructure {
    /// <summary>
    /// Indicate the state of the cold boot.
    /// </summary>
    public enum ColdBootState {
        /// <summary>
        /// Unknown is the default value 0, so an unset state reads as Unknown.
        /// </summary>
        Unknown,
        InProgress,
        Complete
    }
}
