using System;
using System.IO;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Watches a folder and everything below it; a rename is reported under the old name, then the new one,
    /// and a new folder with what it already holds.
    /// </summary>
    public class ObservableFileSystemWatcher : IObservableFileSystemWatcher
    {
        private readonly FileSystemWatcher _watcher;
        private readonly Subject<FileSystemEvent> _changed = new Subject<FileSystemEvent>();
        private readonly Subject<string> _errored = new Subject<string>();

        /// <summary>
        /// Throws ArgumentException when the folder does not exist.
        /// </summary>
        public ObservableFileSystemWatcher(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            _watcher = new FileSystemWatcher(path)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
            };
            _watcher.Created += (_, e) =>
            {
                Publish(e.FullPath, ChangeType.Create);
                // What is made in a new folder before the watcher watches it (mkdir -p, a copied tree) is told too;
                // a folder gone again before it is read is told by its delete.
                try
                {
                    var made = Directory.Exists(e.FullPath) ? Directory.EnumerateFileSystemEntries(e.FullPath, "*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }) : new string[0];
                    foreach (var path in made)
                    {
                        Publish(path, ChangeType.Create);
                    }
                }
                catch (IOException)
                {
                }
            };
            _watcher.Changed += (_, e) => Publish(e.FullPath, ChangeType.Modify);
            _watcher.Deleted += (_, e) => Publish(e.FullPath, ChangeType.Delete);
            _watcher.Renamed += (_, e) =>
            {
                Publish(e.OldFullPath, ChangeType.Rename);
                Publish(e.FullPath, ChangeType.Rename);
            };
            _watcher.Error += (_, e) => _errored.OnNext(e.GetException()?.Message ?? "file system watcher error");
            _watcher.EnableRaisingEvents = true;
        }

        public IObservable<FileSystemEvent> Changed => _changed;

        public IObservable<string> Errored => _errored;

        public string Path { get; }

        private void Publish(string fullPath, ChangeType changeType)
        {
            var targetType = Directory.Exists(fullPath) ? TargetType.Folder
                : File.Exists(fullPath) ? TargetType.File
                : TargetType.Unknown;
            _changed.OnNext(new FileSystemEvent(fullPath, changeType, targetType));
        }

        public void Dispose()
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
        }
    }
}
