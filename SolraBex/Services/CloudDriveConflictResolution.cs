namespace Amazon.CloudDrive.Services {
    /// <summary>
    /// Specifies conflict resolution method when uploading file.
    /// </summary>
    public enum CloudDriveConflictResolution {
        /// <summary>
        /// If a file with the same name already exists it will be overwritten.
        /// </summary>
        None,
        /// <summary>
        /// If a file with the same name already exists the uploaded file name will be changed
        /// with a "name(X).txt" postfix where X is the next highest number.
        /// </summary>
        Rename,
        /// <summary>
        /// If a file with the same name already exists, the file name of the file already on
        /// Cloud Drive will be changed with a "name(X).txt" postfix where X is the next
        /// highest number and the file being uploaded will be left to its original file name.
        /// </summary>
        RenameExisting,
        /// <summary>
        /// If a file with the same name already exists its content is replaced by the upload.
        /// </summary>
        Overwrite
    }
}
