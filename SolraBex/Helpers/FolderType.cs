namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    ///     Folder types supported by the App.
    /// </summary>
    public enum FolderType {
        /// <summary>
        /// Pictures folder
        /// </summary>
        Pictures,

        /// <summary>
        /// Videos folder
        /// </summary>
        Videos,

        /// <summary>
        /// Documents folder
        /// </summary>
        Documents,

        /// <summary>
        /// Music folder
        /// </summary>
        Music,

        /// <summary>
        /// Desktop folder
        /// </summary>
        Desktop
    }
}
