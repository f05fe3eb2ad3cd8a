namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    /// Specify reasons for connection timeout
    /// </summary>
    public enum ObservableStreamTimeoutReason {
        /// <summary>
        /// No data read for a specified period of time
        /// </summary>
        ReadTimeout,

        /// <summary>
        /// Slow data read rate over a specified period of time
        /// </summary>
        SlowConnection
    }
}
