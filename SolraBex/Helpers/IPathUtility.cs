namespace Amazon.CloudDrive.Helpers {
    /// <summary>
    /// Utility for path related operations.
    /// </summary>
    public interface IPathUtility {
        /// <summary>
        /// Returns the relative portion of a file path for a given path.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        /// <param name="path">The absolute path, including all parent folders and filename with extension.</param>
        /// <param name="excludeLastSegmentFromRoot">
        /// TRUE when we don't want to replicate the Root Path last segment
        /// For instance:
        /// Local Folder Path: {c:\MyDocuments\Pictures} and Cloud Drive Folder Path: {Pictures}.
        /// If this flag is set to false, the result will be {Pictures\Myfile.doc}. If it is set to true, the result will be {Myfile.doc}
        /// </param>
        /// <returns>The relative path of the file.</returns>
        string MakeRelativePath(string rootPath, string path, bool excludeLastSegmentFromRoot = true);

        /// <summary>
        /// Returns the relative portion of a Photo path for a given path. This one is special since we are breaking the rule to have to Root Path last segment excluded
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        /// <param name="libraryPath">The library root path.</param>
        /// <param name="path">The absolute path, including all parent folders and filename with extension.</param>
        /// <returns>The relative path of the file.</returns>
        string MakeRelativePathForPhotoLibrary(string rootPath, string libraryPath, string path);
    }
}
