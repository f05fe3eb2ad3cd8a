/*
 * Represents one photo library by its root path and type. It decides which directories a scan
 * should skip: only paths inside the library whose relative part names a Masters or Originals
 * folder are kept.
 */
using System;

namespace Amazon.CloudDrive.Services
{
    public class MacPhotoLibrary : IPhotoLibrary
    {
        private readonly string _photoLibraryPath;
        private readonly PhotoLibraryType _photoLibraryType;

        public MacPhotoLibrary(string photoLibraryPath, PhotoLibraryType photoLibraryType)
        {
            if (photoLibraryPath == null)
            {
                throw new ArgumentNullException(nameof(photoLibraryPath), $"[NullGuard] {nameof(photoLibraryPath)} is null.");
            }

            _photoLibraryPath = photoLibraryPath;
            _photoLibraryType = photoLibraryType;
        }

        /// <summary>
        /// Example: with library /L.photoslibrary, the path /L.photoslibrary/Masters/2019 is kept
        /// (false) and /L.photoslibrary/resources is skipped (true). Paths that don't contain the
        /// library path are skipped too.
        /// </summary>
        public bool ShouldSkipDirectoryInPhotoLibrary(string fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException(nameof(fullPath), $"[NullGuard] {nameof(fullPath)} is null.");
            }

            // After the null check, this branch catches only the empty string.
            if (string.IsNullOrEmpty(fullPath))
            {
                return true;
            }

            if (!fullPath.Contains(_photoLibraryPath))
            {
                return true;
            }

            var relativePath = App.PathUtility.MakeRelativePath(_photoLibraryPath, fullPath, true);
            if (string.IsNullOrEmpty(relativePath))
            {
                return true;
            }

            // The folder-name test is a case-insensitive substring match on the relative path.
            if (relativePath.Contains("Masters", StringComparison.OrdinalIgnoreCase)
                || relativePath.Contains("Originals", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public string Path => _photoLibraryPath;

        public PhotoLibraryType Type => _photoLibraryType;
    }
}
