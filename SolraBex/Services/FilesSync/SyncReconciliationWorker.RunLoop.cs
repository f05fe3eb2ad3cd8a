/*
 * The worker's loop takes the first ready request from _requests, removes it and runs it, and
 * otherwise waits on _event for up to PollInterval. Every cloud scan counts as ready, but a folder
 * scan counts only once its StartTime has passed. Cancellation both wakes the wait and ends the
 * loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public partial class SyncReconciliationWorker
    {
        /// <summary>
        /// Runs the queued requests in order: a cloud scan publishes the changed nodes, a folder
        /// scan (once its start time has come) publishes the path changes it finds on Changed.
        /// </summary>
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Setting the event on cancel wakes a pending WaitOne, so the loop sees the
            // cancellation at once and does not wait out PollInterval.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    ISyncReconciliationRequest request;
                    lock (_requests)
                    {
                        var now = DateTimeOffset.Now;
                        // The lock guards _requests while it is read. FirstOrDefault keeps queue
                        // order but lets a ready request pass a folder scan that is not due yet,
                        // so a folder scan due in five minutes doesn't hold back a cloud scan
                        // behind it.
                        request = _requests.FirstOrDefault(x => !(x is FolderScanRequest folder) || folder.StartTime <= now);
                    }

                    if (request == null)
                    {
                        // The wait ends early when the event is set, then the queue is checked
                        // again.
                        _event.WaitOne(PollInterval);
                        continue;
                    }

                    // The request is removed before it runs, so one that fails is logged and not
                    // run again by this loop.
                    DequeueRequest(request);
                    try
                    {
                        if (request is CloudScanRequest cloudScan)
                        {
                            await ScanCloud(cloudScan, cancellationToken).ConfigureAwait(false);
                        }
                        else if (request is FolderScanRequest folderScan)
                        {
                            await ScanFolder(_changedSubject.OnNext, folderScan, cancellationToken).ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled scan ends the loop rather than moving on to the next
                        // request.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is only logged, and the loop goes on with the next
                        // request.
                        _logger.Error(ex, "reconciliation request {0} failed", request.Type);
                    }
                }
            }
        }
    }
}
