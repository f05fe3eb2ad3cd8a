/*
 * Scans local files on request and publishes each resulting PathChange through Changed. The second
 * RequestScan overload adds an explicit triggerRunLoop flag.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFileScannerService
    {
        IObservable<PathChange> Changed { get; }
        void RequestScan(FileScanRequest request);
        void RequestScan(FileScanRequest request, bool triggerRunLoop);
    }
}
