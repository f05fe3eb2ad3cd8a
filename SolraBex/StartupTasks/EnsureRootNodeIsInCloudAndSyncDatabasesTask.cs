/*
 * Copies the cloud drive's root node into two local stores at startup, under a run context set for
 * sync mode on every launch. It asks the service for nodes matching the filter "isRoot:true" and
 * picks the first entry flagged as root. It saves that node to the cloud drive database and then
 * to the files-sync database. A missing or failed response, or a root without a node id, stops the
 * task with a debug log; a failed save only logs a warning and does not prevent the other save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class EnsureRootNodeIsInCloudAndSyncDatabasesTask : StartupTask
    {
        private readonly ICloudDriveService _service;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFilesSyncDatabase _syncDatabase;
        private readonly ILogger _logger;

        public EnsureRootNodeIsInCloudAndSyncDatabasesTask([NotNull] ICloudDriveService service,
                                                           [NotNull] ICloudDriveDatabase cloudDriveDatabase,
                                                           [NotNull] IFilesSyncDatabase syncDatabase,
                                                           [NotNull] ILogger logger)
        {
            _service = service;
            _cloudDriveDatabase = cloudDriveDatabase;
            _syncDatabase = syncDatabase;
            _logger = logger;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            AmazonHttpResponse<ListNodesResponse> response = await _service.ListNodes("isRoot:true")
                .ConfigureAwait(false);

            if (response == null || !response.IsSuccessStatusCode || response.Data == null)
            {
                _logger.Debug("cannot proceed without root node");
                return;
            }

            // The response is filtered again on IsRoot rather than taking the first entry, so a
            // non-root node returned by the query is never saved.
            Node root = response.Data?.Data?.FirstOrDefault(n => n.IsRoot);
            if (string.IsNullOrWhiteSpace(root?.NodeId))
            {
                _logger.Debug("cannot proceed without root node");
                return;
            }

            if (!_cloudDriveDatabase.SaveNode(root))
            {
                _logger.Warning("could not save node to cloud database");
            }

            if (!_syncDatabase.SaveNode(root))
            {
                _logger.Warning("could not save node to sync database");
            }
        }
    }
}
