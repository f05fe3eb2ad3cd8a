using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Serilog;

// ReSharper disable InconsistentNaming

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Implements IFileSystem on macOS. Enumeration and metadata come from NSFileManager and NSUrl
    /// resource values, streams come from FileStream, and drive facts come from DriveInfo plus the
    /// parsed text output of diskutil.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// Resolved once, when the type is first used: each PATH folder is checked in order for an
        /// existing diskutil file, and the first hit wins. If PATH is unset or has no hit, the
        /// fixed system path is used.
        /// </summary>
        private static readonly string DiskUtilCommand = (System.Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
            .Select(folder => Path.Combine(folder, "diskutil")).FirstOrDefault(File.Exists) ?? "/usr/sbin/diskutil";
        private const string VolumesPath = "/Volumes";

        /// <summary>
        /// Each of these patterns matches one labelled line of `diskutil info` output. Where a
        /// group is present, group 1 captures the rest of that line, because `.` stops at a
        /// newline.
        /// </summary>
        private readonly Regex _systemDriveRegex;
        private readonly Regex _externalRegex;
        private readonly Regex _removableRegex;
        private readonly Regex _protocolRegex;
        private readonly Regex _volumeNameRegex;
        private readonly Regex _volumePathRegex;
        private readonly Regex _volumeUUIDRegex;
        private readonly Regex _partitionUUIDRegex;
        private readonly Regex _readOnlyRegex;
        private readonly IAppSettings _appSettings;

        public FileSystem(IAppSettings appSettings)
        {
            // Multiline makes `$` match at a line end, so this matches only a "Mount Point:" line
            // whose value is exactly "/".
            _systemDriveRegex = new Regex(@"\s*Mount Point:\s*/$", RegexOptions.Compiled | RegexOptions.Multiline);
            _externalRegex = new Regex(@"\s*Device Location:\s+External", RegexOptions.Compiled);
            _removableRegex = new Regex(@"\s*Removable Media:\s+Removable", RegexOptions.Compiled);
            _protocolRegex = new Regex(@"\s*Protocol:\s*(.*)", RegexOptions.Compiled);
            _volumeNameRegex = new Regex(@"\s*Volume Name:\s*(.*)", RegexOptions.Compiled);
            // Used by GetPathRoot for paths that do not exist. Group 1 keeps the
            // "/Volumes/<name>/" prefix: "/Volumes/USB/a/b.txt" gives "/Volumes/USB/".
            _volumePathRegex = new Regex(@"(/Volumes/[^/]+/)(.*)", RegexOptions.Compiled);
            _volumeUUIDRegex = new Regex(@"\s*Volume UUID:\s*(.*)", RegexOptions.Compiled);
            _partitionUUIDRegex = new Regex(@"\s*Partition UUID:\s*(.*)", RegexOptions.Compiled);
            _readOnlyRegex = new Regex(@"\s*Read-Only Volume:\s+Yes", RegexOptions.Compiled);
            _appSettings = appSettings;

            // These paths are resolved once, in the constructor, so later changes to the special
            // folders are not reflected here.
            RestrictedUserPaths = new List<string>
            {
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DesktopDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DocumentDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DownloadsDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MusicDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.PicturesDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.MoviesDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.LibraryDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.ApplicationDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.LibraryDirectory),
                FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.SharedPublicDirectory)
            };
        }

        public IReadOnlyCollection<string> RestrictedUserPaths { get; }

        /// <summary>
        /// Unlike RestrictedUserPaths, this property and DesktopPath look up the folder again on
        /// every access.
        /// </summary>
        public string UserPath => FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.UserDirectory);

        public string DesktopPath => FolderInfo.GetSpecialFolderPath(NSSearchPathDirectory.DesktopDirectory);

        /// <summary>
        /// Returns true only when the path is reported too long or when opening it for reading
        /// throws an IOException. In that case error holds the TransferError mapped from the
        /// exception.
        /// </summary>
        public bool HasIOError(string path, out TransferError error)
        {
            error = TransferError.None;
            if (IsPathTooLong(path))
            {
                error = TransferError.PathTooLong;
                return true;
            }

            try
            {
                // The file is opened and closed at once as a probe. The wide share flags keep the
                // probe from failing just because another process holds the file open for writing
                // or deleting.
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                { }

                return false;
            }
            catch (IOException ioe)
            {
                error = ioe.ToTransferError();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// FileShare.ReadWrite | Delete lets other processes keep writing to, or delete, the file
        /// while it is read. SequentialScan and Asynchronous tune the stream for one forward pass,
        /// and the buffer size comes from app settings.
        /// </summary>
        public Stream OpenRead(string path) =>
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, _appSettings.FileStreamUploadBuffer, FileOptions.Asynchronous | FileOptions.SequentialScan);

        public Stream UploadStream(string path) =>
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, _appSettings.FileStreamUploadBuffer, FileOptions.Asynchronous | FileOptions.SequentialScan);

        /// <summary>
        /// Opens the file, or creates it if missing, for exclusive writing (FileShare.None). The
        /// caller owns and must dispose the returned stream.
        /// </summary>
        public Stream DownloadStream(string path, long? length = null)
        {
            var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, _appSettings.FileStreamDownloadBuffer, FileOptions.Asynchronous | FileOptions.SequentialScan);
            // When a length is given, SetLength grows or truncates the file to exactly that size
            // before any data is written. An existing 10-byte file with length 4 ends up 4 bytes
            // long.
            if (length.HasValue)
                stream.SetLength(length.Value);
            return stream;
        }

        /// <summary>
        /// Passes every argument straight to FileStream with default FileOptions, so, unlike the
        /// other stream methods, the stream is not opened as asynchronous.
        /// </summary>
        public Stream OpenFileStream(string path, FileAccess access, FileMode mode, FileShare share, int bufferSize) =>
            new FileStream(path, mode, access, share, bufferSize);

        /// <summary>
        /// Counts the entries under path without building objects for them. The files and folders
        /// flags restrict the count, and hidden entries and subdirectory descent follow
        /// excludeHidden and option.
        /// </summary>
        public int Count(string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true, bool excludeHidden = true)
        {
            // The directory flag is only prefetched when filtering is needed, that is when files
            // and folders are not both true.
            var excludeDirectories = !(files && folders);
            var resourceKeys = excludeDirectories
                ? new[]
                {
                    NSUrl.IsDirectoryKey
                }
                : new NSString[0];
            var result = 0;
            using (var enumerator = GetEnumerator(path, resourceKeys, option, excludeHidden))
            {
                NSObject anyUrl;
                while ((anyUrl = enumerator.NextObject()) != null)
                {
                    if (!(anyUrl is NSUrl url))
                        continue;
                    if (excludeDirectories)
                    {
                        bool? isDirectory = null;
                        if (url.TryGetResource(NSUrl.IsDirectoryKey, out var resource))
                        {
                            // The flag is read by comparing the returned NSNumber by reference
                            // with the boolean-true NSNumber, not by reading its value.
                            var trueValue = NSNumber.FromBoolean(true);
                            if (resource is NSNumber isDirectoryResource)
                                isDirectory = ReferenceEquals(isDirectoryResource, trueValue);
                        }

                        // While filtering, an entry whose directory flag cannot be read is never
                        // counted.
                        if (!isDirectory.HasValue)
                            continue;
                        // The flags mean "only files" and "only folders". With files=true and
                        // folders=false a directory is skipped and a file is counted. If both are
                        // false, neither test skips, so every entry whose directory flag was
                        // readable is counted.
                        if (files && isDirectory.Value)
                            continue;
                        if (folders && !isDirectory.Value)
                            continue;
                    }

                    ++result;
                }
            }
            return result;
        }

        /// <summary>
        /// Shared by Count, Enumerate and GetDirectories. TopDirectoryOnly maps to skipping
        /// subdirectory descendants, and excludeHidden adds skipping hidden files. The keys are
        /// resource values the enumerator prefetches for each URL.
        /// </summary>
        private NSDirectoryEnumerator GetEnumerator(string path, NSString[] keys, SearchOption option = SearchOption.AllDirectories, bool excludeHidden = true)
        {
            var enumerator = NSFileManager.DefaultManager;
            var options = option == SearchOption.TopDirectoryOnly
                ? NSDirectoryEnumerationOptions.SkipsSubdirectoryDescendants
                : NSDirectoryEnumerationOptions.None;
            if (excludeHidden)
                options |= NSDirectoryEnumerationOptions.SkipsHiddenFiles;
            var pathUrl = NSUrl.FromFilename(path);
            Assume.IsNotNull(pathUrl, nameof(pathUrl), $"Path {path} could not be converted into an NSUrl");
            // Any enumeration error is raised as an exception wrapping the NSError, so it surfaces
            // from NextObject in the caller's loop. Returning false, reached only when there is no
            // error, tells the enumerator to stop.
            return enumerator.GetEnumerator(pathUrl, keys, options, (NSUrl url, NSError error) =>
            {
                if (error != null)
                    throw new AmazonNSErrorException(error);
                return false;
            });
        }

        /// <summary>
        /// Builds a LocalFileSystemObject from NSUrl resource values, mapping them to .NET
        /// FileAttributes. Each value is read on its own, so one that is missing or not of the
        /// expected type leaves that property at its default rather than failing the whole object.
        /// </summary>
        private LocalFileSystemObject GetFileSystemObject(NSUrl pathUrl)
        {
            var trueValue = NSNumber.FromBoolean(true);
            var result = new LocalFileSystemObject
            {
                Path = pathUrl.Path
            };

            var attributes = default(FileAttributes);
            if (pathUrl.TryGetResource(NSUrl.IsDirectoryKey, out var resource))
            {
                if (resource is NSNumber isDirectoryResource)
                {
                    // TargetType is set only when the directory flag is available. Otherwise it
                    // keeps its default.
                    result.TargetType = TargetType.File;
                    if (ReferenceEquals(isDirectoryResource, trueValue))
                    {
                        result.TargetType = TargetType.Folder;
                        attributes |= FileAttributes.Directory;
                    }
                }
            }

            if (pathUrl.TryGetResource(NSUrl.IsHiddenKey, out resource))
            {
                if (resource is NSNumber isHiddenResource)
                {
                    result.IsHidden = false;
                    if (ReferenceEquals(isHiddenResource, trueValue))
                    {
                        result.IsHidden = true;
                        attributes |= FileAttributes.Hidden;
                    }
                }
            }

            // Exclusion from backup is reported as both IsTemporary and FileAttributes.Temporary.
            if (pathUrl.TryGetResource(NSUrl.IsExcludedFromBackupKey, out resource))
            {
                if (resource is NSNumber isExcludedFromBackupResource)
                {
                    result.IsTemporary = false;
                    if (ReferenceEquals(isExcludedFromBackupResource, trueValue))
                    {
                        result.IsTemporary = true;
                        attributes |= FileAttributes.Temporary;
                    }
                }
            }

            // Symbolic links are reported with FileAttributes.ReparsePoint, the closest .NET flag.
            if (pathUrl.TryGetResource(NSUrl.IsSymbolicLinkKey, out resource))
            {
                if (resource is NSNumber isSymbolicLinkResource &&
                    ReferenceEquals(isSymbolicLinkResource, trueValue))
                {
                    attributes |= FileAttributes.ReparsePoint;
                }
            }

            if (pathUrl.TryGetResource(NSUrl.IsPackageKey, out resource))
            {
                if (resource is NSNumber isPackageResource)
                {
                    result.IsPackageFolder = ReferenceEquals(isPackageResource, trueValue);
                }
            }

            if (pathUrl.TryGetResource(NSUrl.FileSizeKey, out resource))
            {
                if (resource is NSNumber fileSizeResource)
                {
                    result.Size = fileSizeResource.Int64Value;
                }
            }

            if (pathUrl.TryGetResource(NSUrl.CreationDateKey, out resource))
            {
                if (resource is NSDate creationDateResource)
                {
                    // The NSDate is converted to DateTime and paired with a zero offset, so both
                    // dates are treated as UTC.
                    result.CreatedDate = new DateTimeOffset((DateTime) creationDateResource, TimeSpan.Zero);
                }
            }

            if (pathUrl.TryGetResource(NSUrl.ContentModificationDateKey, out resource))
            {
                if (resource is NSDate modificationDateResource)
                {
                    result.ModifiedDate = new DateTimeOffset((DateTime) modificationDateResource, TimeSpan.Zero);
                }
            }

            var isReadable = false;
            var isWritable = false;
            if (pathUrl.TryGetResource(NSUrl.IsReadableKey, out resource))
            {
                if (resource is NSNumber isReadableResource)
                {
                    isReadable = ReferenceEquals(isReadableResource, trueValue);
                }
            }

            if (pathUrl.TryGetResource(NSUrl.IsWritableKey, out resource))
            {
                if (resource is NSNumber isWritableResource)
                {
                    isWritable = ReferenceEquals(isWritableResource, trueValue);
                }
            }

            // ReadOnly is set only for an entry that is readable but not writable. One that is
            // neither readable nor writable does not get it.
            if (isReadable && !isWritable)
            {
                attributes |= FileAttributes.ReadOnly;
            }

            // FileAttributes.Normal is used only when no other flag applies. A plain writable file
            // gets Normal, while a hidden, readable, non-writable file gets Hidden | ReadOnly.
            if (attributes == default(FileAttributes))
            {
                attributes = FileAttributes.Normal;
            }

            result.Attributes = attributes;
            return result;
        }

        /// <summary>
        /// Lazily yields one LocalFileSystemObject per entry. Because this is an iterator, nothing
        /// runs, not even building the regex, until the first MoveNext. The native enumerator stays
        /// open until iteration ends or the caller disposes the sequence.
        /// </summary>
        public IEnumerable<LocalFileSystemObject> Enumerate(string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true, bool excludeHidden = true, string searchPattern = "*")
        {
            Regex searchPatternRegex = null;
            // searchPattern is a regular expression tested against the full path, not a wildcard.
            // Only null, empty and "*" disable filtering. A glob such as "*.txt" would be rejected
            // by the Regex constructor on first iteration, while "\.txt$" matches
            // "/Users/u/a.txt".
            if (!string.IsNullOrEmpty(searchPattern) && !searchPattern.Equals("*", StringComparison.Ordinal))
            {
                searchPatternRegex = new Regex(searchPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);
            }

            // These keys cover every resource value GetFileSystemObject reads, so the enumerator
            // prefetches them in the same pass.
            using (var enumerator = GetEnumerator(
                path,
                new []
                {
                    NSUrl.IsHiddenKey,
                    NSUrl.IsDirectoryKey,
                    NSUrl.IsWritableKey,
                    NSUrl.IsReadableKey,
                    NSUrl.IsRegularFileKey,
                    NSUrl.IsPackageKey,
                    NSUrl.IsSymbolicLinkKey,
                    NSUrl.IsExcludedFromBackupKey,
                    NSUrl.FileSizeKey,
                    NSUrl.CreationDateKey,
                    NSUrl.ContentModificationDateKey
                },
                 option,
            excludeHidden))
            {
                NSObject anyUrl;
                while ((anyUrl = enumerator.NextObject()) != null)
                {
                    if (!(anyUrl is NSUrl url))
                        continue;

                    var result = GetFileSystemObject(url);
                    // With both kinds requested, every entry skips the type test and only goes
                    // through the pattern filter.
                    if (files && folders)
                    {
                        if (searchPatternRegex != null)
                        {
                            if (!searchPatternRegex.IsMatch(result.Path))
                                continue;
                        }
                        yield return result;
                        continue;
                    }
                    // Entries whose TargetType is not Folder, including ones left at their default
                    // type, count as files here.
                    var isFolder = result.TargetType == TargetType.Folder;
                    if (files && isFolder)
                        continue;
                    if (folders && !isFolder)
                        continue;
                    if (searchPatternRegex != null)
                    {
                        if (!searchPatternRegex.IsMatch(result.Path))
                            continue;
                    }
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Never returns null in the shown code. A missing path gives an object with
        /// TargetType.Unknown and reason NotFound.
        /// </summary>
        [CanBeNull]
        public LocalFileSystemObject GetPath(string path)
        {
            var fileManager = NSFileManager.DefaultManager;
            var isDirectory = false;
            // FileExists also reports whether the path is a directory, and both the NSUrl and the
            // fallback objects below use that flag.
            var exists = fileManager.FileExists(path, ref isDirectory);
            if (!exists)
            {
                return new LocalFileSystemObject
                {
                    Path = path,
                    TargetType = TargetType.Unknown,
                    UnknownReason = TargetTypeUnknownReason.NotFound
                };
            }

            try
            {
                var pathUrl = new NSUrl(path, isDirectory);
                return GetFileSystemObject(pathUrl);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return new LocalFileSystemObject
                {
                    Path = path,
                    TargetType = isDirectory ? TargetType.Folder : TargetType.File,
                    UnknownReason = TargetTypeUnknownReason.NotFound
                };
            }
            catch (Exception ex) when (ex.IsFilePermissionOrIOException())
            {
                return new LocalFileSystemObject
                {
                    Path = path,
                    TargetType = isDirectory ? TargetType.Folder : TargetType.File,
                    UnknownReason = TargetTypeUnknownReason.Permissions
                };
            }
        }

        /// <summary>
        /// Returns true for both files and directories. The directory flag is ignored.
        /// </summary>
        public bool Exists(string path)
        {
            var fileManager = NSFileManager.DefaultManager;
            var isDirectory = false;
            return fileManager.FileExists(path, ref isDirectory);
        }

        /// <summary>
        /// Unlike GetDirectories, this uses DirectoryInfo wildcard matching (null means "*"),
        /// applies no hidden-entry filtering of its own and returns bare names rather than full
        /// paths.
        /// </summary>
        public string[] GetDirectoryNames(string path, [CanBeNull] string searchPattern = null,
            SearchOption searchOption = SearchOption.AllDirectories) =>
            new DirectoryInfo(path).GetDirectories(searchPattern ?? "*", searchOption).Select(x => x.Name).ToArray();

        /// <summary>
        /// Returns full paths of directories under path, hidden ones excluded. Here only null or
        /// empty disables the filter, and any other pattern, "*" included, is compiled as a regex
        /// and tested against the full path.
        /// </summary>
        public string[] GetDirectories(string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories)
        {
            var results = new List<string>();

            using (var enumerator = GetEnumerator(path, new NSString[]{NSUrl.IsHiddenKey, NSUrl.IsDirectoryKey}, searchOption))
            {
                var searchPatternRegex = !string.IsNullOrEmpty(searchPattern) ? new Regex(searchPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant) : null;

                NSObject anyUrl;
                while ((anyUrl = enumerator.NextObject()) != null)
                {
                    if (!(anyUrl is NSUrl url))
                        continue;

                    // Unlike the other methods, this reads the directory flag through BoolValue
                    // instead of comparing references.
                    if (url.TryGetResource(NSUrl.IsDirectoryKey, out var resource) && ((resource is NSNumber isDirectoryResource) && isDirectoryResource.BoolValue))
                    {
                        if (searchPatternRegex != null)
                        {
                            if (!searchPatternRegex.IsMatch(url.Path))
                                continue;
                        }
                        results.Add(url.Path);
                    }
                }
            }

            return results.ToArray();
        }

        public bool IsPathTooLong(string path) => false;

        /// <summary>
        /// For a folder, opens the folder itself. For a file, opens its parent folder. Failures are
        /// logged, not thrown, so callers get no signal.
        /// </summary>
        public void ViewInFileBrowser(string path)
        {
            if (!Exists(path))
                return;

            try
            {
                var pathAttributes = File.GetAttributes(path);
                var pathIsFolder = pathAttributes.HasFlag(FileAttributes.Directory);
                // If the parent cannot be determined, an empty string is passed on, and any
                // resulting exception lands in the catch below.
                path = pathIsFolder ? path : PathEx.GetParentPath(path) ?? string.Empty;
                NSWorkspace.SharedWorkspace.OpenFile(path);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to open path {path}");
            }
        }

        /// <summary>
        /// Returns false only when NSFileManager reports failure without an NSError. Any NSError is
        /// thrown wrapped. NSFileManager does not overwrite an existing destination. Rename below
        /// behaves the same.
        /// </summary>
        public bool Move(string fromPath, string toPath)
        {
            var fileManager = NSFileManager.DefaultManager;
            var result = fileManager.Move(fromPath, toPath, out var error);
            if (error != null)
                throw new AmazonNSErrorException(error);

            return result;
        }


        /// <summary>
        /// A path that does not exist counts as already deleted and returns true. A path the file
        /// manager reports as not deletable returns false without an exception.
        /// </summary>
        public bool Delete(string path)
        {
            var fileManager = NSFileManager.DefaultManager;
            var isDirectory = false;
            var exists = fileManager.FileExists(path, ref isDirectory);
            if (!exists)
                return true;

            if (!fileManager.IsDeletableFile(path))
                return false;

            // NSFileManager removes a directory together with its contents.
            var result = fileManager.Remove(path, out var error);
            if (error != null)
                throw new AmazonNSErrorException(error);

            return result;
        }

        /// <summary>
        /// A missing path returns true, as in Delete. The NSUrl is built with the directory flag
        /// from FileExists, and the URL of the item's place in the Trash is discarded.
        /// </summary>
        public bool MoveToTrash(string path)
        {
            var fileManager = NSFileManager.DefaultManager;
            var isDirectory = false;
            var exists = fileManager.FileExists(path, ref isDirectory);
            if (!exists)
                return true;

            var pathUrl = new NSUrl(path, isDirectory);
            var result = fileManager.TrashItem(pathUrl, out var _, out var error);
            if (error != null)
                throw new AmazonNSErrorException(error);

            return result;
        }

        public bool Rename(string fromPath, string toPath)
        {
            var fileManager = NSFileManager.DefaultManager;
            var result = fileManager.Move(fromPath, toPath, out var error);
            if (error != null)
                throw new AmazonNSErrorException(error);

            return result;
        }

        /// <summary>
        /// Returns false, after logging, when the attributes cannot be read, when the path is a
        /// directory, or when no size is reported. Size then stays 0.
        /// </summary>
        public bool TryGetFileSize(string path, out long size)
        {
            size = 0;
            var fileManager = NSFileManager.DefaultManager;

            var attributes = fileManager.GetAttributes(path, out var error);
            if (error != null)
            {
                App.Logger.Error("failed to get file size of '{path}' because of {error}", path, error);
                return false;
            }

            if (attributes.Type == NSFileType.Directory)
            {
                App.Logger.Error("path {path} is a directory and doesn't have a size", path);
                return false;
            }

            if (!attributes.Size.HasValue)
            {
                App.Logger.Error("path {path} doesn't have a size", path);
                return false;
            };

            // NSFileManager reports the size as an unsigned value, and it is cast to long here.
            size = (long) attributes.Size.Value;
            return true;
        }

        /// <summary>
        /// Returns 0 when no drive root is a prefix of the path.
        /// </summary>
        public long GetAvailableFreeSpace(string path)
        {
            var drives = DriveInfo.GetDrives();
            var availableSpace = (long) 0;

            path = path.NormalizePathWithTrailingSlash();
            // Longer roots are tried first so that a nested mount wins over "/". With drives "/"
            // and "/Volumes/Data", the path "/Volumes/Data/x" matches "/Volumes/Data/" before "/".
            foreach (var drive in drives.OrderByDescending(x => x.Name.Length))
            {
                var driveRoot = drive.Name.NormalizePathWithTrailingSlash();
                // Both sides end in a slash, so "/Volumes/Data2/x/" does not match the root
                // "/Volumes/Data/".
                if (path.StartsWith(driveRoot))
                {
                    availableSpace = drive.AvailableFreeSpace;
                    break;
                }
            }

            return availableSpace;
        }

        /// <summary>
        /// Passes the hidden flag constant to chflags, replacing the path's flags with that value
        /// alone. Success is chflags returning 0.
        /// </summary>
        public bool HidePath(string path) => chflags(path, chHiddenFlag) == 0;

        /// <summary>
        /// Three cases. For an existing path, the volume URL resource gives the mount point. For a
        /// missing path under /Volumes, the first two path components are taken by regex. Anything
        /// else falls back to the directory separator string.
        /// </summary>
        public string GetPathRoot(string path)
        {
            if (Exists(path))
            {
                var url = NSUrl.FromFilename(path);
                var volumeUrl = url.GetResourceValues(new[] { NSUrl.VolumeURLKey }, out _);
                return (volumeUrl.ValueForKey(NSUrl.VolumeURLKey) as NSUrl).Path;
            }

            // The prefix test ignores case, but the regex that follows is case-sensitive.
            if (path.StartsWith(VolumesPath, StringComparison.InvariantCultureIgnoreCase))
            {
                var match = _volumePathRegex.Match(path);
                if (match.Groups.Count > 1)
                {
                    return match.Groups[1].Value;
                }
            }

            return PathEx.DirectorySeparatorString;
        }

        /// <summary>
        /// Runs `diskutil info` synchronously for the drive whose root prefixes path, then reads
        /// the flags and fields out of its text output. Nothing is cached, so each call starts a
        /// new process.
        /// </summary>
        [ItemCanBeNull]
        public DriveDetails GetDriveDetails(string path)
        {
            var drives = DriveInfo.GetDrives();

            // Drive names are ordered descending by string, not by length, and the first whose
            // name prefixes path is used.
            var drive = drives
                .OrderByDescending(d => d.Name)
                .FirstOrDefault(d => path.StartsWith(d.Name));

            var pipe = new NSPipe();
            var task = new NSTask
            {
                LaunchPath = DiskUtilCommand,
                Arguments = new[]
                {
                    "info",
                    drive.Name
                },
                StandardOutput = pipe
            };

            task.Launch();
            task.WaitUntilExit();

            // The output is read only after diskutil exits. A field missing from the output gives
            // false for the flag regexes and an empty string for the captured values, since a
            // failed match's group value is empty.
            var diskUtilOutput = pipe.ReadHandle.ReadDataToEndOfFile().ToString();
            var isSystemDrive = _systemDriveRegex.IsMatch(diskUtilOutput);
            var isExternal = _externalRegex.IsMatch(diskUtilOutput);
            var isRemovable = _removableRegex.IsMatch(diskUtilOutput);
            var isReadOnly = _readOnlyRegex.IsMatch(diskUtilOutput);
            var driveProtocol = _protocolRegex.Match(diskUtilOutput).Groups[1].Value;
            var driveLabel = _volumeNameRegex.Match(diskUtilOutput).Groups[1].Value;
            var volumeUUID = _volumeUUIDRegex.Match(diskUtilOutput).Groups[1].Value;
            var partitionUUID = _partitionUUIDRegex.Match(diskUtilOutput).Groups[1].Value;

            return new DriveDetails
            {
                Volume = drive.Name,
                VolumeLabel = driveLabel,
                DriveProtocol = driveProtocol,
                IsSystemDrive = isSystemDrive,
                IsExternal = isExternal,
                IsRemovable = isRemovable,
                IsReadOnly = isReadOnly,
                ExternalDriveIdentifier = isExternal ? volumeUUID + partitionUUID : null
            };
        }

        /// <summary>
        /// Has no work to do, because GetDriveDetails keeps no cache to expire.
        /// </summary>
        public void ExpireDriveDetails(string path)
        { }

        /// <summary>
        /// P/Invoke into the system C library. The path is marshalled as a C string, and the call
        /// returns 0 on success and -1 on failure.
        /// </summary>
        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "chflags")]
        public static extern int chflags([MarshalAs(UnmanagedType.LPStr)] string path, uint flags);
        private const uint chHiddenFlag = 0x00008000;

        /// <summary>
        /// Always reports that no shortcut was created, and DeleteShortcut below has no effect.
        /// </summary>
        public bool TryCreateShortcut(string shortcutName, string shortcutDescription, string shortcutArguments) => false;

        public void DeleteShortcut(string shortcutName)
        { }
    }
}
