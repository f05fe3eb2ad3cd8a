/*
 * Chooses which enumerator should walk a given path. The primary photo-library enumerator is asked
 * first, then the fallback photo-library enumerator, and the standard folder enumerator takes
 * every path neither of them claims. The order decides ties: when both photo enumerators accept a
 * path, the primary one wins. All three enumerators are injected once, null-checked in the
 * constructor and shared across every call.
 */
using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <inheritdoc/> 
    public class FileSystemEnumeratorResolver : IFileSystemEnumeratorResolver
    {
        /// <summary>
        /// Default enumerator, returned for any non-null path that neither photo-library enumerator
        /// accepts.
        /// </summary>
        readonly StandardFileSystemEnumerator _standardFolderEnumerator;
        readonly PhotoLibraryEnumerator _photoLibraryEnumerator;
        /// <summary>
        /// Second choice for photo-library paths, consulted only when the primary photo-library
        /// enumerator declines.
        /// </summary>
        readonly PhotoLibraryFallbackEnumerator _photoLibraryFallbackupEnumerator;

        public FileSystemEnumeratorResolver(
            StandardFileSystemEnumerator standardFolderEnumerator,
            PhotoLibraryEnumerator photoLibraryEnumerator,
            PhotoLibraryFallbackEnumerator photoLibraryFallbackupEnumerator)
        {
            // Rejecting nulls here lets GetEnumerator call CanHandlePath on the fields without
            // further checks.
            if (standardFolderEnumerator == null)
            {
                throw new ArgumentNullException(nameof(standardFolderEnumerator), "[NullGuard] standardFolderEnumerator is null.");
            }

            if (photoLibraryEnumerator == null)
            {
                throw new ArgumentNullException(nameof(photoLibraryEnumerator), "[NullGuard] photoLibraryEnumerator is null.");
            }

            if (photoLibraryFallbackupEnumerator == null)
            {
                throw new ArgumentNullException(nameof(photoLibraryFallbackupEnumerator), "[NullGuard] photoLibraryFallbackupEnumerator is null.");
            }

            _standardFolderEnumerator = standardFolderEnumerator;
            _photoLibraryEnumerator = photoLibraryEnumerator;
            _photoLibraryFallbackupEnumerator = photoLibraryFallbackupEnumerator;
        }

        /// <inheritdoc/> 
        public IFileSystemEnumerator GetEnumerator(string path)
        {
            // A null path throws here instead of reaching the CanHandlePath calls.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), "[NullGuard] path is null.");
            }

            // Checked first, so a path it accepts never reaches the fallback, even if the fallback
            // would also accept it.
            if (_photoLibraryEnumerator.CanHandlePath(path))
            {
                return _photoLibraryEnumerator
                ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FileSystem.IFileSystemEnumerator Amazon.CloudDrive.Services.FileSystem.FileSystemEnumeratorResolver::GetEnumerator(System.String)' is null.");
            }
            if (_photoLibraryFallbackupEnumerator.CanHandlePath(path))
            {
                return _photoLibraryFallbackupEnumerator ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FileSystem.IFileSystemEnumerator Amazon.CloudDrive.Services.FileSystem.FileSystemEnumeratorResolver::GetEnumerator(System.String)' is null.");
            }

            // Reached only when both CanHandlePath checks returned false.
            return _standardFolderEnumerator
                ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FileSystem.IFileSystemEnumerator Amazon.CloudDrive.Services.FileSystem.FileSystemEnumeratorResolver::GetEnumerator(System.String)' is null.");
        }
    }
}
