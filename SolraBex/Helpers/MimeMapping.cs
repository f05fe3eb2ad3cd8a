using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Extension for getting MIME type information from a filename
    /// (located in System.Web.MimeMapping, but not included in Core/Shared)
    /// </summary>
    public static class MimeMapping
    {
        // The prefix used by MIMEs for images
        public const string ImageType = "image/";
        public const string VideoType = "video/";

        /// <summary>
        /// Finds the right MIME type to use for the given file
        /// </summary>
        public static string GetMimeMapping([DisallowNull] string fileName)
        {
            var defaultValue = "application/unknown";
            // Get the file extension
            var extension = System.IO.Path.GetExtension(fileName);
            // Path.GetExtension returns null only for a null name. A name with no extension gives
            // an empty string, which still goes to the lookup.
            if (extension == null) return defaultValue;

            // Map it
            var lookupStr = extension.ToLowerInvariant();
            return MimeTypeMap.GetMimeType(lookupStr);
        }

        public static bool IsImageType([DisallowNull] this string fileName)
        {
            return GetMimeMapping(fileName).StartsWith(ImageType, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsImageSidecar([DisallowNull] string fileName)
        {
            // Get the file extension
            var extension = PathEx.GetExtension(fileName);
            // The extension goes to the sidecar set as returned, without the lowercasing
            // GetMimeMapping applies.
            return MimeTypeMap.ImageSidecars.Contains(extension);
        }

        public static bool IsVideoType([DisallowNull] this string fileName)
        {
            return GetMimeMapping(fileName).StartsWith(VideoType, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsVideoSidecar([DisallowNull] string fileName)
        {
            var extension = PathEx.GetExtension(fileName);
            return MimeTypeMap.VideoSidecars.Contains(extension);
        }

        public static bool IsOtherType([DisallowNull] string fileName)
        {
            // Also true for unknown, extensionless and sidecar files, which GetContentType reports
            // as Other, None or Sidecar.
            return !GetMimeMapping(fileName).StartsWith(ImageType, StringComparison.OrdinalIgnoreCase)
                && !GetMimeMapping(fileName).StartsWith(VideoType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds the icon to use for the given file type
        /// </summary>
        public static string GetIconMapping([DisallowNull] string fileName)
        {
            var defaultValue = "default";
            // Get the file extension
            var extension = PathEx.GetExtension(fileName);
            if (extension == null) return defaultValue;

            // Map it
            var lookupStr = extension.ToLower();
            return MimeTypeMap.GetIconType(lookupStr);
        }

        /// <summary>
        /// Gets the content type of an IFileSystemObject. This will return ContentType.None for folders
        /// and ContentType.Other for files without a known type
        /// </summary>
        public static ContentType GetContentType([DisallowNull] IFileSystemObject fso)
        {
            // A folder is None whatever its name, so a folder named "a.jpg" is never Image.
            if (fso.TargetType == TargetType.Folder)
                return ContentType.None;

            var type = GetContentType(fso.Path);
            // For file objects, None from the name check becomes Other, leaving None for folders
            // only.
            if (type == ContentType.None) return ContentType.Other;
            return type;
        }

        /// <summary>
        /// Figures out the content type of a given file based on its file name
        /// </summary>
        public static ContentType GetContentType([DisallowNull] string fileName)
        {
            var mime = GetMimeMapping(fileName);

            // MIME prefixes are checked before the sidecar sets, so an extension that maps to
            // image/ or video/ is never classified as Sidecar.
            if (mime.StartsWith(ImageType, StringComparison.OrdinalIgnoreCase))
            {
                return ContentType.Image;
            }
            if (mime.StartsWith(VideoType, StringComparison.OrdinalIgnoreCase))
            {
                return ContentType.Video;
            }
            if (IsImageSidecar(fileName) || IsVideoSidecar(fileName))
            {
                return ContentType.Sidecar;
            }
            // Reached for names like "IMG_0001" or "photo.", which have no extension and so give
            // None.
            if (String.IsNullOrEmpty(System.IO.Path.GetExtension(fileName)))
            {
                return ContentType.None;
            }
            return ContentType.Other;
        }
    }
}
