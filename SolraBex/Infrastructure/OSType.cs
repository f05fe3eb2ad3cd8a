namespace Amazon.CloudDrive.Infrastructure {
    /// <summary>
    /// Enum type to describe the current OS type of the running environment.
    /// </summary>
    public enum OSType {
        /// <summary>
        /// Values are implicit: Windows is 0, Mac is 1 and Test is 2.
        /// </summary>
        Windows,
        Mac,
        Test
    }
}
