/*
 * Maps file extensions to MIME types and MIME types to icon names, and lists the sidecar
 * extensions. The static constructor fills Mimes through a local Add helper, which expands a type
 * ending in "/" or "-" by appending each extension. GetMimeType looks the extension up, and
 * GetIconType turns that type into an icon, falling back by type family. LazyContentMap builds its
 * lists from Mimes on first use, after the static constructor has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Extension (lower case, with the dot) to MIME type and icon name; sidecar files that travel with photos and videos.
    /// </summary>
    public static class MimeTypeMap
    {
        /// <summary>
        /// Returned for a null or unknown extension.
        /// </summary>
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// Keys are extensions with the leading dot, compared without regard to case; only the
        /// static constructor fills it.
        /// </summary>
        private static readonly Dictionary<string, string> Mimes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keyed by MIME type, not by extension; several types share one icon, such as text/csv
        /// with the spreadsheet types.
        /// </summary>
        private static readonly Dictionary<string, string> Icons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"application/pdf", "pdf_file"}, {"application/zip", "zip_file"}, {"application/x-7z-compressed", "zip_file"},
            {"application/x-rar-compressed", "zip_file"}, {"application/gzip", "zip_file"}, {"application/x-tar", "zip_file"},
            {"application/msword", "doc_file"}, {"application/vnd.openxmlformats-officedocument.wordprocessingml.document", "doc_file"},
            {"application/rtf", "doc_file"}, {"application/vnd.ms-excel", "xls_file"},
            {"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xls_file"}, {"text/csv", "xls_file"},
            {"application/vnd.ms-powerpoint", "ppt_file"}, {"application/vnd.openxmlformats-officedocument.presentationml.presentation", "ppt_file"},
            {"text/html", "markup_file"}, {"application/xml", "markup_file"}, {"text/xml", "markup_file"}, {"text/plain", "txt_file"},
            {"application/x-apple-diskimage", "app_file"}, {"application/x-msdownload", "app_file"}, {"application/vnd.apple.installer+xml", "app_file"},
        };

        /// <summary>
        /// Sidecar extensions are not in Mimes, so GetMimeType gives the default type for them.
        /// </summary>
        public static readonly ISet<string> ImageSidecars = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {".xmp", ".aae"};

        public static readonly ISet<string> VideoSidecars = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {".thm", ".lrv"};

        static MimeTypeMap()
        {
            // Splits the list on single spaces. "image/" with "png" stores ".png" as "image/png",
            // and "image/x-raw-" with "nef" gives "image/x-raw-nef".
            void Add(string mime, string extensions)
            {
                // Because this assigns through the indexer, a later Add for the same extension
                // replaces the earlier type.
                foreach (var extension in extensions.Split(' '))
                    Mimes["." + extension] = mime.EndsWith("/") || mime.EndsWith("-") ? mime + extension : mime;
            }
            Add("image/", "jpeg png gif bmp tiff webp heic heif");
            Add("image/jpeg", "jpg jpe");
            Add("image/tiff", "tif");
            Add("image/x-icon", "ico");
            Add("image/svg+xml", "svg");
            // camera RAW formats
            Add("image/x-raw-", "arw cr2 cr3 crw dcr dng erf k25 kdc mef mos mrw nef nrw orf pef raf raw rw2 rwl sr2 srf srw x3f");
            // The prefix form gives "video/avi", and "video/3gpp" for ".3gpp"; ".3gp" gets that
            // type from a separate call below.
            Add("video/", "mp4 mpeg webm ogg 3gpp 3gpp2 avi");
            Add("video/quicktime", "mov qt");
            Add("video/x-m4v", "m4v");
            // ".mpeg" already got "video/mpeg" from the prefix call above; this call adds the
            // other spellings.
            Add("video/mpeg", "mpg mpe m2v");
            Add("video/mp2t", "mts m2ts ts");
            Add("video/x-ms-wmv", "wmv");
            Add("video/x-ms-asf", "asf");
            Add("video/x-flv", "flv");
            Add("video/x-matroska", "mkv");
            Add("video/3gpp", "3gp");
            Add("video/3gpp2", "3g2");
            Add("video/x-ms-vob", "vob");
            Add("video/x-dv", "dv");
            Add("audio/mpeg", "mp3");
            // Gives "audio/wav", "audio/aac", "audio/flac" and "audio/aiff".
            Add("audio/", "wav aac flac aiff");
            Add("audio/mp4", "m4a");
            Add("application/pdf", "pdf");
            Add("application/zip", "zip");
            Add("application/x-7z-compressed", "7z");
            Add("application/x-rar-compressed", "rar");
            Add("application/gzip", "gz tgz");
            Add("application/x-tar", "tar");
            Add("application/msword", "doc");
            Add("application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx");
            Add("application/rtf", "rtf");
            Add("application/vnd.ms-excel", "xls");
            Add("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx");
            Add("text/csv", "csv");
            Add("application/vnd.ms-powerpoint", "ppt");
            Add("application/vnd.openxmlformats-officedocument.presentationml.presentation", "pptx");
            Add("text/html", "html htm");
            Add("application/xml", "xml");
            // ".log" and ".md" are mapped as plain text, so they get the txt_file icon.
            Add("text/plain", "txt log md");
            Add("application/x-apple-diskimage", "dmg");
            Add("application/x-msdownload", "exe");
            Add("application/vnd.apple.installer+xml", "pkg");
        }

        /// <summary>
        /// Extensions by content type (Image, Video, Sidecar), lower case with the dot.
        /// </summary>
        public static readonly Lazy<Dictionary<ContentType, IEnumerable<string>>> LazyContentMap =
            new Lazy<Dictionary<ContentType, IEnumerable<string>>>(() => new Dictionary<ContentType, IEnumerable<string>>
            {
                [ContentType.Image] = Mimes.Where(m => m.Value.StartsWith(MimeMapping.ImageType)).Select(m => m.Key).ToList(),
                [ContentType.Video] = Mimes.Where(m => m.Value.StartsWith(MimeMapping.VideoType)).Select(m => m.Key).ToList(),
                [ContentType.Sidecar] = ImageSidecars.Concat(VideoSidecars).ToList(),
            });

        /// <summary>
        /// The extension must include the dot: "jpg" finds nothing and returns the default, while
        /// ".JPG" matches because the lookup ignores case.
        /// </summary>
        public static string GetMimeType(string extension) =>
            extension != null && Mimes.TryGetValue(extension, out var mime) ? mime : DefaultMimeType;

        public static string GetIconType(string extension)
        {
            var mime = GetMimeType(extension);
            // An exact entry in Icons takes precedence over the family checks below.
            if (Icons.TryGetValue(mime, out var icon))
                return icon;
            if (mime.StartsWith(MimeMapping.ImageType))
                return "img_file";
            if (mime.StartsWith(MimeMapping.VideoType))
                return "vid_file";
            // An audio type not caught above gives "mp3_file"; anything left over gives "default".
            return mime.StartsWith("audio/") ? "mp3_file" : "default";
        }
    }
}
