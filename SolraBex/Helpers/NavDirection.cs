namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    /// Provide the direction indication during a navigation
    /// </summary>
    public enum NavDirection {
        /// <summary>
        /// To move forward
        /// </summary>
        Forward,

        /// <summary>
        /// To move backward
        /// </summary>
        Backward
    }
}
