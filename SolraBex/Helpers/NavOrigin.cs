namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    /// This origin provides a hint to how the navigation is initiated
    /// </summary>
    public enum NavOrigin {
        /// <summary>
        /// The OriginNone is the default value and indicates no hints can be extracted from the navigation
        /// </summary>
        None,

        /// <summary>
        /// The AutoCycle indicates the navigation was initiated because of the automatic cycle
        /// </summary>
        AutoCycle,

        /// <summary>
        /// The Cycle indicates the Navigation was initiated using mouse (click and swipe)
        /// </summary>
        Cycle,

        /// <summary>
        /// The KeyboardCycle indicates the navigation was initiated using the keyboard cycle
        /// </summary>
        KeyboardCycle
    };
}
