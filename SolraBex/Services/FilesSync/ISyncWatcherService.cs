/*
 * Publishes each sync Operation it finds through the OperationFound observable.
 */
using System;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ISyncWatcherService
    {
        IObservable<Operation> OperationFound { get; }
    }
}
