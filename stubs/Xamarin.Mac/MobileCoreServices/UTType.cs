// Stand-in for Apple's MobileCoreServices uniform type identifiers (Xamarin.Mac is not available on Linux):
// a small table from file extension to type identifier and its parent type.
using System;
using System.Collections.Generic;
using Foundation;

namespace MobileCoreServices
{
    public static class UTType
    {
        static readonly Dictionary<string, string> ByExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "jpg", "public.jpeg" }, { "jpeg", "public.jpeg" }, { "jpe", "public.jpeg" }, { "png", "public.png" },
            { "gif", "com.compuserve.gif" }, { "tif", "public.tiff" }, { "tiff", "public.tiff" }, { "bmp", "com.microsoft.bmp" },
            { "ico", "com.microsoft.ico" }, { "heic", "public.heic" }, { "heif", "public.heif" }, { "webp", "org.webmproject.webp" },
            { "psd", "com.adobe.photoshop-image" }, { "svg", "public.svg-image" }, { "dng", "com.adobe.raw-image" },
            { "cr2", "com.canon.cr2-raw-image" }, { "nef", "com.nikon.raw-image" }, { "arw", "com.sony.arw-raw-image" },
            { "mov", "com.apple.quicktime-movie" }, { "mp4", "public.mpeg-4" }, { "m4v", "com.apple.m4v-video" },
            { "avi", "public.avi" }, { "txt", "public.plain-text" }, { "pdf", "com.adobe.pdf" }, { "zip", "public.zip-archive" },
        };

        static readonly Dictionary<string, string> Parent = new Dictionary<string, string>
        {
            { "public.jpeg", "public.image" }, { "public.png", "public.image" }, { "com.compuserve.gif", "public.image" },
            { "public.tiff", "public.image" }, { "com.microsoft.bmp", "public.image" }, { "com.microsoft.ico", "public.image" },
            { "public.heic", "public.heif-standard" }, { "public.heif", "public.heif-standard" }, { "public.heif-standard", "public.image" },
            { "org.webmproject.webp", "public.image" }, { "com.adobe.photoshop-image", "public.image" }, { "public.svg-image", "public.image" },
            { "com.adobe.raw-image", "public.camera-raw-image" }, { "com.canon.cr2-raw-image", "public.camera-raw-image" },
            { "com.nikon.raw-image", "public.camera-raw-image" }, { "com.sony.arw-raw-image", "public.camera-raw-image" },
            { "public.camera-raw-image", "public.image" }, { "public.image", "public.data" },
            { "com.apple.quicktime-movie", "public.movie" }, { "public.mpeg-4", "public.movie" }, { "com.apple.m4v-video", "public.movie" },
            { "public.avi", "public.movie" }, { "public.movie", "public.data" }, { "public.plain-text", "public.data" },
            { "com.adobe.pdf", "public.data" }, { "public.zip-archive", "public.data" }, { "public.data", "public.item" },
        };

        public static NSString Image { get; } = new NSString("public.image");
        public static NSString Movie { get; } = new NSString("public.movie");
        public static NSString TagClassFilenameExtension { get; } = new NSString("public.filename-extension");

        // Unknown extensions get a dynamic identifier, as on macOS.
        public static string CreatePreferredIdentifier(string tagClass, string tag, string conformingToUti)
        {
            // Only the filename-extension tag class is handled, and any other, such as a MIME
            // type, gives null; the conformingToUti argument is ignored, whereas macOS uses it to
            // choose among candidates.
            if (tagClass != TagClassFilenameExtension || tag == null)
            {
                return null;
            }

            return ByExtension.TryGetValue(tag, out string uti) ? uti : "dyn.a" + Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(tag.ToLowerInvariant())).ToLowerInvariant();
        }

        /// <summary>
        /// Each identifier has at most one parent in this table, so only one chain is walked; macOS
        /// types can conform to several, so a query such as public.plain-text against public.text
        /// is true there but false here.
        /// </summary>
        public static bool ConformsTo(string uti, string conformsToUti)
        {
            for (string t = uti; t != null; t = Parent.TryGetValue(t, out string p) ? p : null)
            {
                if (t == conformsToUti)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
