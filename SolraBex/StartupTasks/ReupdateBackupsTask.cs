/*
 * Schedules a repeating check that downloads the list of nodes marked for re-update and resets
 * matching entries in the manual-upload and sync databases to waiting. On start the task registers
 * OnTick with the shared timer at an interval of ReupdateIntervalInHours hours. Each tick pages
 * through the list 200 ids at a time, drops nodes found to be deleted and hands the rest to both
 * databases. It records health metrics for the retrieval and for ids that neither database
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using NullGuard;
using Serilog;
using Serilog.Events;
using AmazonHttpResponse = Amazon.CloudDrive.Services.AmazonHttpResponse<Amazon.CloudDrive.Services.CloudDrive.Model.NodeIdListResponse>;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ReupdateBackupsTask : StartupTask
    {
        private readonly IAppSettings _appSettings;
        private readonly TickTockTimer _timer;
        private readonly IManualUploadDatabase _manualUploadDb;
        private readonly RetriableCloudDriveService _cloudDriveService;
        private readonly IFilesSyncDatabase _syncDb;
        private readonly INodeService _nodeService;

        public ReupdateBackupsTask(IAppSettings appSettings, TickTockTimer timer, IManualUploadDatabase manualUploadDb, ICloudDriveService cloudDriveService, IFilesSyncDatabase syncDb, INodeService nodeService) {
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }
            if (manualUploadDb == null)
            {
                throw new ArgumentNullException(nameof(manualUploadDb));
            }
            if (cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }
            if (syncDb == null)
            {
                throw new ArgumentNullException(nameof(syncDb));
            }
            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }
            _appSettings = appSettings;
            _timer = timer;
            _manualUploadDb = manualUploadDb;
            // OnTick calls GetReupdateList through this field, which holds the service under its
            // retriable type.
            _cloudDriveService = cloudDriveService as RetriableCloudDriveService;
            _syncDb = syncDb;
            _nodeService = nodeService;
        }

        protected override Task InternalRun(StartupContext args) {
            // The interval goes to the timer as a delegate that reads the setting, not as a fixed
            // TimeSpan; InternalRun returns at once and the work happens on ticks.
            _timer.TickEvery(() => TimeSpan.FromHours(_appSettings.ReupdateIntervalInHours), OnTick);

            return Task.FromResult(true);
        }

        /// <summary>
        /// EnableReupdate is checked at each tick, so turning it off skips the work while the timer
        /// keeps firing.
        /// </summary>
        private async void OnTick(DateTimeOffset tick) {
            if (!_appSettings.EnableReupdate) {
                return;
            }
            var reupdateNodeList = new List<ReupdateNode>();
            string nextToken = null;

            var sw = Stopwatch.StartNew();
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalStarted, 1, null, LogEventLevel.Information);
            AmazonHttpResponse res;
            // Pages until the service returns no continuation token. Each request asks for up to
            // 200 ids after the previous token, and the token is null on the first call.
            do
            {
                res = await _cloudDriveService.GetReupdateList(nextToken, 200).ConfigureAwait(false);
                if (res.IsSuccessStatusCode)
                {
                    nextToken = res?.Data?.NextToken;
                    if (res?.Data?.Data != null)
                    {
                        reupdateNodeList.AddRange(res.Data.Data);
                    }
                }
                else
                {
                    // A failed page ends the whole tick: the count gathered so far is reported as
                    // the failure value and no database is touched. Both lists are local, so the
                    // next tick starts again from the first page.
                    App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalFailure, reupdateNodeList.Count, null, LogEventLevel.Information);
                    return;
                }
            } while (nextToken != null);
            // Elapsed time covers only the paged retrieval, not the deletion checks or database
            // updates below.
            sw.Stop();
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalSuccess, reupdateNodeList.Count, null, LogEventLevel.Information);
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RetrievalTimeInMilliseconds, sw.ElapsedMilliseconds, null, LogEventLevel.Information);
            if (reupdateNodeList.Count == 0) {
                return;
            }
            
            var nodeIdList = new List<string>(reupdateNodeList.Count);
            var trashedAndPurgedNodes = 0;
            // Ids are checked one after another, each lookup awaited before the next. A lookup may
            // go to the network when the node is not in the local database.
            foreach (var nodeId in reupdateNodeList.Select(reupdateNode => reupdateNode.NodeId)) {
                var isNodeDeleted = await _nodeService.IsNodeDeleted(nodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                if (!isNodeDeleted)
                {
                    nodeIdList.Add(nodeId);
                }
                else
                {
                    trashedAndPurgedNodes++;
                }
            }
            
            var nodesUpdatedInManualUpload = _manualUploadDb.SetReupdateNodesToWaiting(nodeIdList);
            var nodesUpdatedInAutoSync = _syncDb.SetReupdateNodesToWaiting(nodeIdList);
            // When both databases report the same node, the subtraction can go negative, hence
            // Math.Max below. Example: 10 listed, 2 deleted, 5 updated in manual upload and 4 in
            // sync give 10 - 5 - 4 - 2 = -1, reported as 0.
            var nodesNotFoundInAnyDb = reupdateNodeList.Count - nodesUpdatedInManualUpload - nodesUpdatedInAutoSync - trashedAndPurgedNodes;
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.NodeIdNotPresent, Math.Max(0, nodesNotFoundInAnyDb), null, LogEventLevel.Information);
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.NodeTrashedOrPurged, trashedAndPurgedNodes, null, LogEventLevel.Information);
        }
    }
}
