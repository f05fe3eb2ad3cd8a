/*
 * Scans local folders in two ways. Scan returns an observable of PathChange tied to a cancellation
 * token. RequestScan returns void, which leaves the shared Changed stream as the place where
 * callers observe results.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFolderScannerService
    {
        IObservable<PathChange> Scan(FolderScanRequest request, CancellationToken cancellationToken);
        IObservable<PathChange> Changed { get; }

        void RequestScan(FolderScanRequest request);
    }
}
