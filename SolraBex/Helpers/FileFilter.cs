using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Autofac.Core;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// What is never backed up or synced: junk files, temporary files (unless allowEdits, for files in the middle of
    /// a save), symbolic links, files excluded from backup, and hidden files when the customer excludes them.
    /// </summary>
    public class FileFilter : IFileSystemFilter
    {
        private static readonly string[] JunkFiles = { ".DS_Store", ".localized", "Icon\r", "Thumbs.db", "desktop.ini", ".com.apple.timemachine.supported" };

        private static readonly Regex TemporaryFile = new Regex(
            @"^(\.sb-[0-9a-f]+-\w+|tmp[A-Za-z0-9]{6}|~\$.*|\.~lock\..*#|\._.*|.*\.(tmp|temp|swp|crdownload|download|part|partial))$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly Mutable<ICustomerSettings> _customerSettings;

        public FileFilter(Mutable<ICustomerSettings> customerSettings)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        public bool IsIgnored(string path, bool allowEdits = false) =>
            IsIgnored(path, GetAttributes(path), allowEdits);

        public bool IsIgnored(LocalFileSystemObject i, bool allowEdits = false) =>
            i == null || IsIgnored(i.Path, i.Attributes | (i.IsHidden ? FileAttributes.Hidden : 0) | (i.IsTemporary ? FileAttributes.Temporary : 0), allowEdits);

        public bool IsIgnored(string path, FileAttributes attributes, bool allowEdits = false)
        {
            if (string.IsNullOrEmpty(path) || IsJunkFile(path))
                return true;
            if (!allowEdits && IsTemporaryFile(path))
                return true;
            if ((attributes & (FileAttributes.ReparsePoint | FileAttributes.Temporary | FileAttributes.System)) != 0)
                return true;
            return IsHidden(path, attributes);
        }

        public bool IsHidden(string path, bool ignoreCustomerSettings = false) =>
            IsHidden(path, GetAttributes(path), ignoreCustomerSettings);

        public bool IsHidden(LocalFileSystemObject i, bool ignoreCustomerSettings = false) =>
            i != null && IsHidden(i.Path, i.Attributes | (i.IsHidden ? FileAttributes.Hidden : 0), ignoreCustomerSettings);

        /// <summary>
        /// Hidden by attribute or dot name; unless ignoreCustomerSettings, only when the customer excludes hidden files.
        /// </summary>
        public bool IsHidden(string path, FileAttributes attributes, bool ignoreCustomerSettings = false)
        {
            var hidden = (attributes & FileAttributes.Hidden) != 0 || (PathEx.GetFileName(path ?? "")?.StartsWith(".") ?? false);
            return hidden && (ignoreCustomerSettings || ExcludeHidden());
        }

        public bool IsJunkFile(string path) =>
            !string.IsNullOrEmpty(path) && JunkFiles.Contains(PathEx.GetFileName(path), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing folder counts as empty; one that can't be read does not.
        /// </summary>
        public bool IsFolderEmpty(string path)
        {
            try
            {
                return !Directory.Exists(path) || Directory.EnumerateFileSystemEntries(path).All(IsJunkFile);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool IsTemporaryFile(string path) =>
            !string.IsNullOrEmpty(path) && TemporaryFile.IsMatch(PathEx.GetFileName(path) ?? "");

        private bool ExcludeHidden()
        {
            try
            {
                return _customerSettings()?.ExcludeHiddenFilesAndFolders ?? true;
            }
            catch (DependencyResolutionException)
            {
                // no customer yet: the default of the setting
                return true;
            }
        }

        private static FileAttributes GetAttributes(string path)
        {
            try
            {
                // a symbolic link comes with ReparsePoint
                return File.GetAttributes(path);
            }
            catch (Exception)
            {
                return FileAttributes.Normal;
            }
        }
    }
}
