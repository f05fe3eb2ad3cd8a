/*
 * Maps five well-known user folders to their current-user paths, resolved once in the constructor,
 * and answers path, display-name, existence and icon queries for them. The name, existence and
 * icon queries all go through GetFolderPath, so a folder type outside the map yields an empty
 * path.
 */
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using Foundation;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    public class MacFolderManager : IFolderManager
    {
        private Dictionary<FolderType, string> _defaultFolderTypesToPathDictionary;
        public MacFolderManager()
        {
            // Paths are captured here, so a folder moved later keeps its old path for the life of
            // this object.
            var desktopDirectories = NSSearchPath.GetDirectories(NSSearchPathDirectory.DesktopDirectory, NSSearchPathDomain.User, true);
            var moviesDirectories = NSSearchPath.GetDirectories(NSSearchPathDirectory.MoviesDirectory, NSSearchPathDomain.User, true);
            var documentsDirectories = NSSearchPath.GetDirectories(NSSearchPathDirectory.DocumentDirectory, NSSearchPathDomain.User, true);
            var musicDirectories = NSSearchPath.GetDirectories(NSSearchPathDirectory.MusicDirectory, NSSearchPathDomain.User, true);
            var picturesDirectories = NSSearchPath.GetDirectories(NSSearchPathDirectory.PicturesDirectory, NSSearchPathDomain.User, true);

            // Each entry takes the first user-domain match, and the Movies folder serves the
            // Videos type.
            _defaultFolderTypesToPathDictionary = new Dictionary<FolderType, string>
            {
                { FolderType.Desktop, desktopDirectories[0] ?? "" },
                { FolderType.Videos, moviesDirectories[0] ?? "" },
                { FolderType.Documents, documentsDirectories[0] ?? "" },
                { FolderType.Music, musicDirectories[0] ?? "" },
                { FolderType.Pictures, picturesDirectories[0] ?? "" }
            };
        }

        public string GetFolderPath(FolderType folderType)
        {
            _defaultFolderTypesToPathDictionary.TryGetValue(folderType, out var defaultDirectory);
            // TryGetValue leaves defaultDirectory null for a missing key, which is turned into an
            // empty string.
            if (defaultDirectory == null)
            {
                return "";
            }

            return defaultDirectory;
        }

        public string GetFolderName(FolderType folderType)
        {
            var folderPath = GetFolderPath(folderType);
            // DisplayName gives the name Finder shows, which can be localized rather than the raw
            // last path segment.
            return NSFileManager.DefaultManager.DisplayName(folderPath);
        }

        public bool IsFolderAvailable(FolderType folderType)
        {
            var folderPath = GetFolderPath(folderType);
            // An unmapped type gives an empty path, which is reported unavailable without touching
            // the file system.
            if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
            {
                return true;
            }

            return false;
        }

        public object GetIcon(FolderType folderType)
        {
            return NSWorkspace.SharedWorkspace.IconForFile(GetFolderPath(folderType));
        }

        public Task<long> CalculateFileCount(FolderType folderType, CancellationToken cancellationToken)
        {
            return Task.FromResult(0L);
        }
    }
}
