/*
 * Describes one folder for selection in the UI: the constructor fills its path, display name, icon
 * and selected flag, while its byte size stays null until GetDirectorySize walks the tree. Static
 * helpers resolve icons, macOS special-folder paths and folder existence without an instance.
 */
using System;
using AppKit;
using System.IO;
using System.Linq;
using Foundation;
using Splat;

namespace Amazon.CloudDrive.Helpers
{
    public class FolderInfo
    {
        public FolderInfo(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            FolderPath = path;
            // Path.GetFileName takes the last segment, so "/Users/a/Docs" gives "Docs", but a path
            // ending in a separator gives an empty name.
            FolderName = Path.GetFileName(path);
            Selected = true;
            Icon = GetIcon(path);
            Selected = true;
        }

        public bool Selected { get; set; }
        
        public NSImage Icon { get; set; }
        
        public string FolderName { get; set; }

        public string FolderPath { get; set; }

        public long? Size { get; set; }

        public void GetDirectorySize()
        {
            try
            {
                var fileSystemFilter = Locator.Current.GetService<IFileSystemFilter>();

                // Takes every file in all subfolders; only each file's own attributes are checked
                // below, so files inside a hidden folder still count unless the filter ignores
                // them.
                var files = Directory.GetFiles(FolderPath, "*.*", SearchOption.AllDirectories);
                // For files of 100 and 50 bytes plus a hidden one of 30, Size becomes 150.
                Size = files
                    .Select(file => new FileInfo(file))
                    .Where(info => 
                        !fileSystemFilter.IsIgnored(
                            info.FullName,
                            info.Attributes,
                            false) &&
                        !info.Attributes.IsFlagSet(FileAttributes.Hidden))
                    .Sum(info => info.Length);
            }
            catch (Exception e)
            {
                // Any failure, such as an unreadable subfolder, leaves Size null rather than a
                // partial total.
                App.Logger.Error(e, "Failed to get directory size: {0}", FolderPath);
                Size = null;
            }
        }

        public static NSImage GetIcon(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // When the path gives no icon, a generic folder icon chosen by type is used.
            return NSWorkspace.SharedWorkspace.IconForFile(path) ?? 
                   NSWorkspace.SharedWorkspace.IconForFileType("kGenericFolderIcon");
        }

        public static string GetSpecialFolderPath(NSSearchPathDirectory folderType)
        {
            var directoryPath = "";
            var nsDirectoryPath = NSSearchPath.GetDirectories(folderType, NSSearchPathDomain.User, true);
            // Only the user directory has a fallback; any other folder type with no search result
            // returns an empty string.
            if (nsDirectoryPath == null || nsDirectoryPath.Length == 0)
            {
                if (folderType == NSSearchPathDirectory.UserDirectory)
                {
                    directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
            }
            else
            {
                directoryPath = nsDirectoryPath[0];
            }

            return directoryPath;
        }
        public static bool IsFolderAvailable(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                return true;
            }

            return false;
        }
    }
}
