using System;

namespace Amazon.CloudDrive.Services.Schedules
{
    public interface IBackupWatcherService
    {
        /// <summary>
        ///     Stream to subscribe to when interested in folder contents change events.
        /// </summary>
        IObservable<BackupWatcherChange> BackupChangedSubject { get; }

        /// <summary>
        /// Errors come on a separate stream, so subscribing only to changes misses watcher
        /// failures.
        /// </summary>
        IObservable<BackupWatcherError> WatcherOnErrorSubject { get; }

        void AddFileSystemWatcherForPath(string path);

        void RemoveFileSystemWatcherForPath(string path);
    }
}
