/*
 * Recognises photo library packages and maps paths inside them to IPhotoLibrary objects. A path
 * counts as a library only when it ends in one of two package extensions and the file system
 * reports a type identifier listed in PhotoLibraryTypeIdentifierValues. IsPhotoLibraryContent
 * trims a deeper path back to its package root and checks that root. TryGetPhotoLibrary uses it to
 * build a MacPhotoLibrary for a file or folder. TryGetContentsFolder lists a library's Masters or
 * Originals subfolders through IFileSystem.
 */
using Amazon.CloudDrive.Helpers;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.CloudDrive.Services.FileSystem;
using Serilog;

namespace Amazon.CloudDrive.Services
{
    public class PhotoLibraryService : IPhotoLibraryService
    {
        private const string PhotoLibraryExtension = ".photoslibrary";
        private const string MigratedPhotosLibraryExtension = ".migratedPhotoLibrary";

        /// <summary>
        /// Four type identifiers map onto three library types; the migrated identifier shares the
        /// AppleiPhoto type.
        /// </summary>
        private static readonly Dictionary<string, PhotoLibraryType> PhotoLibraryTypeIdentifierValues = new Dictionary<string, PhotoLibraryType>
        {
            {"com.apple.photo.library", PhotoLibraryType.AppleiPhoto},
            {"com.apple.aperture.library", PhotoLibraryType.Aperture},
            {"com.apple.migratedphotolibrary", PhotoLibraryType.AppleiPhoto },
            {"com.apple.photos.library", PhotoLibraryType.ApplePhotos },
        };

        /// <summary>
        /// Standard user folders are rejected by exact string match before any extension check
        /// runs.
        /// </summary>
        private static readonly List<string> KnownNotPhotosLibraries = new List<string>
        {
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.UserDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DesktopDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DocumentDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MusicDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.PicturesDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MoviesDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.LibraryDirectory),
            FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.ApplicationDirectory)
        };

        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;

        public PhotoLibraryService(ILogger logger, IFileSystem fileSystem)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), $"[NullGuard] {nameof(logger)} is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem), $"[NullGuard] {nameof(fileSystem)} is null.");
            }

            _logger = logger;
            _fileSystem = fileSystem;
        }

        public bool IsPhotoLibraryPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), $"[NullGuard] {nameof(path)} is null.");
            }

            var isPhotoLibrary = false;
            // The extension test ignores case. The type identifier is read only for matching
            // names, so other paths never touch the file system here.
            if (path.EndsWith(PhotoLibraryExtension, StringComparison.InvariantCultureIgnoreCase) ||
                path.EndsWith(MigratedPhotosLibraryExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                var typeIdentifier = GetTypeIdentifier(path);
                isPhotoLibrary = PhotoLibraryTypeIdentifierValues.ContainsKey(typeIdentifier);
            }

            return isPhotoLibrary;
        }

        public bool IsPhotoLibraryContent(string path, [CanBeNull] out string photoLibraryPath)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), $"[NullGuard] {nameof(path)} is null.");
            }

            photoLibraryPath = null;

            if (KnownNotPhotosLibraries.Contains(path))
            {
                return false;
            }

            if (!path.Contains(PhotoLibraryExtension) && !path.Contains(MigratedPhotosLibraryExtension))
            {
                return false;
            }

            // The path is cut just after the first package extension found. For example,
            // /Users/u/Pics.photoslibrary/Masters/a.jpg becomes /Users/u/Pics.photoslibrary. A
            // path that already ends in the extension is left unchanged.
            string photoLibrarySubstring = path;
            int indexOfKnownExtension = path.IndexOf(PhotoLibraryExtension, StringComparison.InvariantCultureIgnoreCase);
            if (indexOfKnownExtension >= 0 && indexOfKnownExtension + PhotoLibraryExtension.Length < photoLibrarySubstring.Length)
            {
                photoLibrarySubstring = photoLibrarySubstring.Remove(indexOfKnownExtension + PhotoLibraryExtension.Length);
            }

            // The migrated extension is trimmed the same way, applied to the result of the first
            // trim.
            int indexOfMigratedPhotosLibraryExtension = path.IndexOf(MigratedPhotosLibraryExtension, StringComparison.InvariantCultureIgnoreCase);
            if (indexOfMigratedPhotosLibraryExtension >= 0 && indexOfMigratedPhotosLibraryExtension + MigratedPhotosLibraryExtension.Length < photoLibrarySubstring.Length)
            {
                photoLibrarySubstring = photoLibrarySubstring.Remove(path.IndexOf(MigratedPhotosLibraryExtension, StringComparison.InvariantCultureIgnoreCase) + MigratedPhotosLibraryExtension.Length);
            }

            // The out value is set only when the trimmed root passes the type-identifier check.
            // Otherwise it stays null and the method returns false.
            if (IsPhotoLibraryPath(photoLibrarySubstring))
            {
                photoLibraryPath = photoLibrarySubstring;
            }

            return photoLibraryPath != null;
        }

        public bool TryGetPhotoLibrary(string path, [CanBeNull] out IPhotoLibrary photoLibrary)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path), $"[NullGuard] {nameof(path)} is null.");
            }

            photoLibrary = null;

            var isPathDirectory = false;
            // A path that doesn't exist gives false. For a file, its parent directory is examined
            // instead of the file itself.
            if (NSFileManager.DefaultManager.FileExists(path, ref isPathDirectory))
            {
                photoLibrary = isPathDirectory ? InternalTryGetPhotoLibrary(path) : InternalTryGetPhotoLibrary(PathEx.GetParentPath(path));
            }

            return photoLibrary != null;
        }

        public bool TryGetContentsFolder(string photoLibraryPath, [CanBeNull] out string[] contentsFolderPaths)
        {
            if (photoLibraryPath == null)
            {
                throw new ArgumentNullException(nameof(photoLibraryPath), $"[NullGuard] {nameof(photoLibraryPath)} is null.");
            }

            // The pattern matches names ending in Masters or Originals, ignoring case, and only
            // directly under the library. The word boundary rejects names such as "OldMasters".
            contentsFolderPaths = _fileSystem.GetDirectories(photoLibraryPath, @"(?i)\b(Masters$|Originals$)", SearchOption.TopDirectoryOnly);
            // Only a null result counts as failure. An empty array still returns true.
            if (contentsFolderPaths == null)
            {
                _logger.Error("Couldn't find Masters or Originals folder under the photo library path: {0}", photoLibraryPath);
                return false;
            }

            return true;
        }

        private string GetTypeIdentifier(string path)
        {
            var photoLibraryUrl = NSUrl.FromFilename(path);
            // Only the type-identifier resource is requested. The checks below confirm the first
            // returned key is that key before the first value is used.
            var typeIdKeyResource = photoLibraryUrl.GetResourceValues(new[] { NSUrl.TypeIdentifierKey }, out var error);

            // A lookup error is thrown as NSErrorException instead of being treated as "not a
            // library".
            if (error != null)
            {
                throw new NSErrorException(error);
            }

            // Missing or mismatched resource data gives null instead of an exception.
            if (typeIdKeyResource == null || typeIdKeyResource.Keys.Length == 0 || typeIdKeyResource.Keys[0].ToString() != NSUrl.TypeIdentifierKey || typeIdKeyResource.Values.Length == 0)
            {
                return null;
            }

            return typeIdKeyResource.Values[0].ToString();
        }

        private IPhotoLibrary InternalTryGetPhotoLibrary(string directory)
        {
            if (IsPhotoLibraryContent(directory, out string photoLibraryPath))
            {
                var prefix = GetTypeIdentifier(photoLibraryPath);
                // The key is present here because IsPhotoLibraryContent only succeeds after
                // IsPhotoLibraryPath found this identifier in the map.
                var photoLibraryType =  PhotoLibraryTypeIdentifierValues[prefix];
                return new MacPhotoLibrary(photoLibraryPath, photoLibraryType);
            }

            return null;
        }
    }
}
