/*
 * Watches one path and exposes its file-system changes and error messages as two observable
 * streams. The factory creates one watcher per path. Each watcher is IDisposable, so whoever
 * creates it must dispose it.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Helpers;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IObservableFileSystemWatcher : IDisposable
    {
        IObservable<FileSystemEvent> Changed { get; }
        IObservable<string> Errored { get; }
        string Path { get; }
    }

    public interface IObservableFileSystemWatcherFactory
    {
        IObservableFileSystemWatcher CreateWatcher(string path);
    }
}
