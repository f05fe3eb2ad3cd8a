using System;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    public class PathUtility : IPathUtility
    {
        private readonly IFileSystem _fileSystem;

        public PathUtility(IFileSystem fileSystem)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            _fileSystem = fileSystem;
        }

        /// <summary>
        ///     Returns a path with the given <paramref name="rootPath" /> removed from the beginning of the
        ///     the <paramref name="path" />.
        /// </summary>
        /// <param name="rootPath">Root path to remove (e.g. /user/docs).</param>
        /// <param name="path">Path to remove the root from (e.g. /user/docs/file.txt).</param>
        /// <param name="excludeLastSegmentFromRoot">True to exclude everything on the root after the last slash (e.g. docs).</param>
        /// <returns>Path with the root removed (e.g. /file.txt or docs/file.txt).</returns>
        [CanBeNull]
        public string MakeRelativePath(string rootPath, string path, bool excludeLastSegmentFromRoot = true)
        {
            if (rootPath == null)
            {
                throw new ArgumentNullException(nameof(rootPath));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // This check runs after the null check and also rejects empty or whitespace paths.
            Require.IsNotNullOrWhiteSpace(path, nameof(path));

            // Check the path contains the root path
            if (!PathEx.IsPathChildOf(path, rootPath))
            {
                // A path that is not under the root is returned unchanged, not as null.
                return path;
            }

            // If the two paths are the same
            if (PathEx.IsSamePath(rootPath, path))
            {
                // Check if we should exclude the last segment and return the relevant value
                if (!excludeLastSegmentFromRoot)
                {
                    // When the paths are equal and the last root segment is kept, only that
                    // segment is returned. For "/user/docs" this is "docs".
                    return PathEx.GetFileName(path);
                }

                // Otherwise, the two paths are entirely the same
                return null;
            }

            // If we want to exclude the last segment from the root
            if (excludeLastSegmentFromRoot && rootPath == path)
            {
                // We are at the end of the path, so return nothing
                return null;
            }

            // Normalize the root path to ensure no duplication
            if (excludeLastSegmentFromRoot)
            {
                rootPath = PathEx.NormalizePathWithTrailingSlash(rootPath);
            }

            // When the last segment is kept, the cut starts just after the root's last separator.
            // For root "/user/docs" and path "/user/docs/f.txt" the result is "docs/f.txt";
            // otherwise it is "f.txt".
            int startIndex = excludeLastSegmentFromRoot
                ? rootPath.Length
                : rootPath.LastIndexOfAny(PathEx.PathSeparatorChars) + 1;
            return path.Substring(startIndex);
        }

        [CanBeNull]
        public string MakeRelativePathForPhotoLibrary(string rootPath, string libraryPath, string path)
        {
            if (rootPath == null)
            {
                throw new ArgumentNullException(nameof(rootPath));
            }

            if (libraryPath == null)
            {
                throw new ArgumentNullException(nameof(libraryPath));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Normalize paths to prevent duplication
            rootPath = rootPath.TrimEnd(PathEx.PathSeparatorChars);
            // Trailing separators are removed so that the child checks and the relative paths
            // below do not double a separator.
            libraryPath = libraryPath.TrimEnd(PathEx.PathSeparatorChars);

            // Check the path contains the root path
            if (!PathEx.IsPathChildOf(path, rootPath))
            {
                return path;
            }

            // Check the library path contains the root path
            if (!PathEx.IsPathChildOf(libraryPath, rootPath))
            {
                // Any path outside the library falls back to the plain relative path under the
                // root.
                return MakeRelativePath(rootPath, path, true);
            }

            // Check the given path contains the library path
            if (!PathEx.IsPathChildOf(path, libraryPath))
            {
                return MakeRelativePath(rootPath, path, true);
            }

            // Determine the library contents path
            string relativeLibraryPath = MakeRelativePath(rootPath, libraryPath, false);
            // For a relative library path "Pics/My.photoslibrary" the contents path is "Pics/My".
            string libraryContentsPath = Path.Combine(PathEx.GetParentPath(relativeLibraryPath), Path.GetFileNameWithoutExtension(relativeLibraryPath));

            string[] directoryNames = _fileSystem.GetDirectoryNames(libraryPath, "*",
                SearchOption.AllDirectories);

            // "Masters" is preferred over "Originals". SingleOrDefault throws if more than one
            // subfolder anywhere in the tree has the same matching name.
            string originalsDirectory = directoryNames.SingleOrDefault(l => l.Equals("Masters", StringComparison.OrdinalIgnoreCase)) ?? directoryNames.SingleOrDefault(l => l.Equals("Originals", StringComparison.OrdinalIgnoreCase));
            
            // Check we found both relative paths
            if (libraryContentsPath == null ||
                originalsDirectory == null)
            {
                return MakeRelativePath(rootPath, path, true);
            }

            // Return the relative path to the path
            return Path.Combine(libraryContentsPath, MakeRelativePath(libraryPath, path, true) ?? string.Empty);
        }
    }
}
