// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): URLs, with the
// resource values of file URLs read from the Linux file system.
using System;
using System.IO;
using System.Linq;
using MobileCoreServices;
using ObjCRuntime;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        static readonly string[] PackageExtensions = { "app", "bundle", "framework", "plugin", "kext", "pkg", "mpkg", "photoslibrary", "photolibrary", "aplibrary", "migratedphotolibrary", "rtfd" };

        readonly string absolute;
        readonly string filePath;

        public NSUrl(string urlString) { absolute = urlString ?? throw new ArgumentNullException(nameof(urlString)); }
        public NSUrl(NSString urlString) : this(urlString?.ToString()) { }

        // A file URL (file:///...), with a trailing slash for a directory.
        public NSUrl(string path, bool isDir)
        {
            filePath = System.IO.Path.GetFullPath(path ?? throw new ArgumentNullException(nameof(path)));
            if (filePath.Length > 1)
            {
                filePath = filePath.TrimEnd('/');
            }

            string encoded = string.Join("/", filePath.Split('/').Select(Uri.EscapeDataString));
            absolute = "file://" + encoded + (isDir && filePath != "/" ? "/" : "");
        }

        public static NSUrl FromFilename(string url) => new NSUrl(url, Directory.Exists(url));

        public static NSUrl FromString(string s) =>
            Uri.TryCreate(s, UriKind.Absolute, out _) || Uri.TryCreate(s, UriKind.Relative, out _) ? new NSUrl(s) : null;

        Uri Parsed => Uri.TryCreate(absolute, UriKind.Absolute, out Uri u) ? u : null;

        public string AbsoluteString => absolute;
        public bool IsFileUrl => filePath != null || absolute.StartsWith("file:", StringComparison.OrdinalIgnoreCase);
        public string Host => Parsed?.Host;
        public string Query => Parsed is Uri u && u.Query.Length > 0 ? u.Query.Substring(1) : null;

        public string Path
        {
            get
            {
                if (filePath != null)
                {
                    return filePath;
                }

                string p = Parsed is Uri u ? Uri.UnescapeDataString(u.AbsolutePath) : null;
                return p != null && p.Length > 1 ? p.TrimEnd('/') : p;
            }
        }

        public string PathExtension => System.IO.Path.GetExtension(Path ?? string.Empty).TrimStart('.');

        // The URL-decoded value of a query parameter, or null.
        public string GetParameterValue(string name)
        {
            foreach (string pair in (Query ?? string.Empty).Split('&'))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                if (key == name)
                {
                    return eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }

            return null;
        }

        public override string ToString() => absolute;
        public override string Description => absolute;
        public override bool IsEqual(NSObject other) => other is NSUrl u && u.absolute == absolute;
        public override int GetHashCode() => absolute.GetHashCode();

        public static NSString IsDirectoryKey { get; } = new NSString("NSURLIsDirectoryKey");
        public static NSString IsHiddenKey { get; } = new NSString("NSURLIsHiddenKey");
        public static NSString IsPackageKey { get; } = new NSString("NSURLIsPackageKey");
        public static NSString IsSymbolicLinkKey { get; } = new NSString("NSURLIsSymbolicLinkKey");
        public static NSString IsRegularFileKey { get; } = new NSString("NSURLIsRegularFileKey");
        public static NSString IsExcludedFromBackupKey { get; } = new NSString("NSURLIsExcludedFromBackupKey");
        public static NSString IsReadableKey { get; } = new NSString("NSURLIsReadableKey");
        public static NSString IsWritableKey { get; } = new NSString("NSURLIsWritableKey");
        public static NSString FileSizeKey { get; } = new NSString("NSURLFileSizeKey");
        public static NSString CreationDateKey { get; } = new NSString("NSURLCreationDateKey");
        public static NSString ContentModificationDateKey { get; } = new NSString("NSURLContentModificationDateKey");
        public static NSString TypeIdentifierKey { get; } = new NSString("NSURLTypeIdentifierKey");
        public static NSString VolumeURLKey { get; } = new NSString("NSURLVolumeURLKey");

        // Values as macOS gives them: shared boolean NSNumbers, sizes only for regular files; false when the
        // item is missing or the key unknown.
        public bool TryGetResource(NSString key, out NSObject value)
        {
            value = null;
            string p = IsFileUrl ? Path : null;
            if (p == null || key == null || !FileInfoNative.TryStat(p, out FileInfoNative.Stat st))
            {
                return false;
            }

            string name = key;
            switch (name)
            {
                case "NSURLIsDirectoryKey": value = NSNumber.FromBoolean(st.IsDirectory); break;
                case "NSURLIsRegularFileKey": value = NSNumber.FromBoolean(st.IsRegular); break;
                case "NSURLIsSymbolicLinkKey": value = NSNumber.FromBoolean(st.IsSymlink); break;
                case "NSURLIsHiddenKey": value = NSNumber.FromBoolean(FileInfoNative.IsHidden(p)); break;
                case "NSURLIsReadableKey": value = NSNumber.FromBoolean(FileInfoNative.Access(p, FileInfoNative.R_OK)); break;
                case "NSURLIsWritableKey": value = NSNumber.FromBoolean(FileInfoNative.Access(p, FileInfoNative.W_OK)); break;
                case "NSURLIsExcludedFromBackupKey": value = NSNumber.FromBoolean(FileInfoNative.IsExcludedFromBackup(p)); break;
                case "NSURLFileSizeKey":
                    if (!st.IsRegular)
                    {
                        return false;
                    }

                    value = NSNumber.FromInt64(st.Size);
                    break;
                case "NSURLIsPackageKey":
                    // Whether an item is a package depends only on this extension list, whereas
                    // macOS also reads the Finder package bit and the document types that
                    // applications register as packages.
                    value = NSNumber.FromBoolean(st.IsDirectory && PackageExtensions.Contains(PathExtension.ToLowerInvariant()));
                    break;
                case "NSURLCreationDateKey": value = NSDate.FromTimeIntervalSince1970(st.CreationTime); break;
                case "NSURLContentModificationDateKey": value = NSDate.FromTimeIntervalSince1970(st.ModificationTime); break;
                case "NSURLTypeIdentifierKey":
                    // Every directory, packages included, gives public.folder here; macOS gives
                    // packages such as application bundles their own type identifiers.
                    value = new NSString(st.IsDirectory ? "public.folder" : st.IsSymlink ? "public.symlink"
                        : UTType.CreatePreferredIdentifier(UTType.TagClassFilenameExtension, PathExtension, null));
                    break;
                case "NSURLVolumeURLKey": value = new NSUrl(FileInfoNative.MountPoint(p), true); break;
                default: return false;
            }

            return true;
        }

        public NSDictionary GetResourceValues(NSString[] keys, out NSError error)
        {
            error = null;
            var result = new NSMutableDictionary();
            if (IsFileUrl && Path != null && !FileInfoNative.TryStat(Path, out _))
            {
                error = new NSError(NSError.CocoaErrorDomain, (nint)(long)NSCocoaError.FileReadNoSuchFile);
                return null;
            }

            foreach (NSString key in keys ?? new NSString[0])
            {
                if (TryGetResource(key, out NSObject v))
                {
                    result[key] = v;
                }
            }

            return result;
        }
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest() { }
        public NSUrlRequest(NSUrl url) : this(url, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60) { }

        public NSUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
        {
            Url = url;
            CachePolicy = cachePolicy;
            TimeoutInterval = timeoutInterval;
        }

        public NSUrl Url { get; }
        public NSUrlRequestCachePolicy CachePolicy { get; }
        public double TimeoutInterval { get; }
    }
}
