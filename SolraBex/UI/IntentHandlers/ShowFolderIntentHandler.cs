/*
 * Opens a folder in the system shell for a show-folder intent, after recording the intent's
 * business metric. The folder is the intent's path itself when the file system reports it as a
 * folder, and otherwise its parent.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;
using System;
using System.Diagnostics;
using System.IO;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowFolderIntentHandler : IntentEventHandler<ShowFolderIntent>
    {
        private readonly IFileSystem _fileSystem;

        public ShowFolderIntentHandler([AllowNull]IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected override void Execute([AllowNull]ShowFolderIntent intent)
        {
            App.AddBusinessMetric(intent.Metric);
            var type = _fileSystem.GetPath(intent.Path).TargetType;
            var path = type == TargetType.Folder ? intent.Path : PathEx.GetParentPath(intent.Path);
            // Nothing is opened when the chosen path is empty or does not exist on disk. For
            // example, a file whose parent folder was deleted opens nothing.
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                // UseShellExecute lets the operating system open the directory in its file
                // browser.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
        }
    }
}
