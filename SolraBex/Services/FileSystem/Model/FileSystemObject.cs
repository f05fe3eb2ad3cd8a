/*
 * Models entries found on the local disk, and the counters kept while walking them. The
 * CreateFileSystemObject extension turns a System.IO FileSystemInfo into a LocalFileSystemObject:
 * it normalizes the path and copies type, size, attributes and timestamps. A
 * PhotoLibraryFileSystemObject is then built from such an object plus a library path. Cloud paths
 * come from the local path taken relative to the user directory. WalkStats adds discovered and
 * persisted counts under a lock, so several callers can update one instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    [ExcludeFromCodeCoverage]
    public abstract class FileSystemObject : IFileSystemObject
    {
        public string Path { get; set; }

        /// <summary>
        /// Computed from Path on every read, so it follows later changes to Path; Name works the
        /// same way.
        /// </summary>
        public virtual string ParentPath => PathEx.GetParentPath(Path);

        public TargetType TargetType { get; set; }

        /// <summary>
        /// Both dates start as the construction time and only carry real values once a caller
        /// overwrites them, as CreateFileSystemObject does.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.Now;

        public DateTimeOffset ModifiedDate { get; set; } = DateTimeOffset.Now;

        public long Size { get; set; }

        public virtual string Name => PathEx.GetFileName(Path);

        public abstract string GetCloudPath();

        public abstract string GetCloudParentPath();

        public override string ToString()
        {
            return $"{TargetType}: {Path} (modified: {ModifiedDate}, size: {Size})" ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FileSystem.Model.FileSystemObject::ToString()' is null.");
        }
    }
    [ExcludeFromCodeCoverage]
    public class LocalFileSystemObject : FileSystemObject
    {
        /// <summary>
        /// True only while no unknown-type reason is recorded; CreateFileSystemObject sets None, so
        /// every object it builds reports Exists.
        /// </summary>
        public bool Exists => UnknownReason == TargetTypeUnknownReason.None;

        public bool IsHidden { get; set; }

        public bool IsTemporary { get; set; }

        public bool IsPackageFolder { get; set; }

        public TargetTypeUnknownReason UnknownReason { get; set; }

        public FileAttributes Attributes { get; set; } = FileAttributes.Normal;

        /// <summary>
        /// Create a .NET Standard IO framework FileSystemInfo instance for the file system object
        /// </summary>
        /// <returns>The FileSystemInfo instance for the file system object</returns>
        public FileSystemInfo CreateInfo()
        {
            // A DirectoryInfo is returned only when Path is not a file but is a directory; every
            // other case, including a path where nothing exists, yields a FileInfo.
            if (!File.Exists(Path) && Directory.Exists(Path))
            {
                return new DirectoryInfo(Path) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IO.FileSystemInfo Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject::CreateInfo()' is null.");
            }
            return new FileInfo(Path) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IO.FileSystemInfo Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject::CreateInfo()' is null.");
        }

        public override string GetCloudPath()
        {
            // Maps the local Path to a path relative to Constants.UserDirectoryPath, which is used
            // as the cloud path; GetCloudParentPath does the same for ParentPath.
            return App.PathUtility.MakeRelativePath(Constants.UserDirectoryPath, Path, true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject::GetCloudPath()' is null.");
        }

        public override string GetCloudParentPath()
        {
            return App.PathUtility.MakeRelativePath(Constants.UserDirectoryPath, ParentPath, true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject::GetCloudParentPath()' is null.");
        }
    }
    [ExcludeFromCodeCoverage]
    public static class LocalFileSystemObjectExtensions
    {
        public static LocalFileSystemObject CreateFileSystemObject(this FileSystemInfo fsi)
        {
            if (fsi == null)
            {
                throw new ArgumentNullException("fsi", "[NullGuard] fsi is null.");
            }
            LocalFileSystemObject localFileSystemObject = new LocalFileSystemObject();
            // Anything that is neither a FileInfo nor a DirectoryInfo is typed Unknown, yet
            // UnknownReason is still set to None below.
            localFileSystemObject.TargetType = fsi is FileInfo ? TargetType.File : (fsi is DirectoryInfo ? TargetType.Folder : TargetType.Unknown);
            localFileSystemObject.Path = PathEx.NormalizePathWithoutTrailingSlash(fsi.FullName);
            FileInfo fileInfo = fsi as FileInfo;
            // Only files have a length; folders and other entries get 0.
            localFileSystemObject.Size = fileInfo?.Length ?? 0;
            localFileSystemObject.IsHidden = fsi.Attributes.HasFlag(FileAttributes.Hidden);
            localFileSystemObject.IsTemporary = fsi.Attributes.HasFlag(FileAttributes.Temporary);
            localFileSystemObject.UnknownReason = TargetTypeUnknownReason.None;
            localFileSystemObject.Attributes = fsi.Attributes;
            try
            {
                // The DateTime is converted implicitly to DateTimeOffset using the local offset.
                // Either that conversion or the read itself can throw, and then the value falls
                // back to the current time rather than failing the whole object.
                localFileSystemObject.ModifiedDate = fsi.LastWriteTime;
            }
            catch (Exception)
            {
                localFileSystemObject.ModifiedDate = DateTimeOffset.Now;
            }
            try
            {
                // Same fallback to the current time as for the write time.
                localFileSystemObject.CreatedDate = fsi.CreationTime;
            }
            catch (Exception)
            {
                localFileSystemObject.CreatedDate = DateTimeOffset.Now;
            }
            return localFileSystemObject ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObjectExtensions::CreateFileSystemObject(System.IO.FileSystemInfo)' is null.");
        }
    }
    [ExcludeFromCodeCoverage]
    public class PhotoLibraryFileSystemObject : LocalFileSystemObject
    {
        public string EditedFilePath { get; set; }

        public string PhotoLibraryPath { get; set; }

        public PhotoLibraryFileSystemObject()
        {
        }

        /// <summary>
        /// Copies only Path, TargetType, both dates, IsHidden and Size from the source.
        /// IsTemporary, Attributes and UnknownReason keep this object's defaults, and
        /// EditedFilePath stays null.
        /// </summary>
        public PhotoLibraryFileSystemObject(LocalFileSystemObject localFileSystemObject, string photoLibraryPath)
        {
            if (localFileSystemObject == null)
            {
                throw new ArgumentNullException("localFileSystemObject", "[NullGuard] localFileSystemObject is null.");
            }
            if (photoLibraryPath == null)
            {
                throw new ArgumentNullException("photoLibraryPath", "[NullGuard] photoLibraryPath is null.");
            }
            Path = localFileSystemObject.Path;
            TargetType = localFileSystemObject.TargetType;
            CreatedDate = localFileSystemObject.CreatedDate;
            ModifiedDate = localFileSystemObject.ModifiedDate;
            IsHidden = localFileSystemObject.IsHidden;
            Size = localFileSystemObject.Size;
            PhotoLibraryPath = photoLibraryPath;
        }
    }
    public class WalkStats
    {
        /// <summary>
        /// Guards both counters so that concurrent Add calls don't lose increments.
        /// </summary>
        private readonly object _statsUpdateLock = new object();

        public long DiscoveredCount { get; private set; }

        public long PersistedCount { get; private set; }

        /// <summary>
        /// Either argument may be left null to update just the other counter; for example,
        /// Add(persistedCount: 3) raises only PersistedCount by 3.
        /// </summary>
        public void Add(long? discoveredCount = null, long? persistedCount = null)
        {
            lock (_statsUpdateLock)
            {
                if (discoveredCount.HasValue)
                {
                    DiscoveredCount += discoveredCount.Value;
                }
                if (persistedCount.HasValue)
                {
                    PersistedCount += persistedCount.Value;
                }
            }
        }

        /// <summary>
        /// Adds the other instance's current totals into this one, under this instance's lock.
        /// </summary>
        public void Add(WalkStats otherStats)
        {
            if (otherStats == null)
            {
                throw new ArgumentNullException("otherStats", "[NullGuard] otherStats is null.");
            }
            lock (_statsUpdateLock)
            {
                DiscoveredCount += otherStats.DiscoveredCount;
                PersistedCount += otherStats.PersistedCount;
            }
        }
    }
}
