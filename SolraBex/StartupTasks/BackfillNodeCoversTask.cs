/*
 * Refreshes nodes that have no cover. It reads from the local database the ids of nodes with no
 * cover and fetches each of them again from the network through the node service. The task
 * completes once every fetch has finished. The fetched nodes are not used here, and failures are
 * only logged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public class BackfillNodeCoversTask : StartupTask
    {
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly INodeService _nodeService;
        private readonly ILogger _logger;

        public BackfillNodeCoversTask([NotNull] ICloudDriveDatabase cloudDriveDatabase,
                                      [NotNull] INodeService nodeService,
                                      [NotNull] ILogger logger)
        {
            _cloudDriveDatabase = cloudDriveDatabase;
            _nodeService = nodeService;
            _logger = logger;
        }

        protected override async Task InternalRun([NotNull] StartupContext args)
        {
            var nodeIds = _cloudDriveDatabase.GetNodesWithNoCovers();

            // With no ids, the node service is never called and the task completes at once.
            if (nodeIds.Any())
            {
                // Fetches run in parallel; the continuation logs any fault, so
                // one failing node neither stops the others nor fails the task.
                await Task.WhenAll(nodeIds.Select(nodeId => _nodeService.GetNode(nodeId, NodeSource.Network).ContinueWith(t =>
                {
                    // Only a faulted fetch has a non-null Exception. A canceled fetch has none, so
                    // it is neither logged nor treated as a failure.
                    if (t.Exception != null)
                    {
                        // t.Exception is an AggregateException that wraps whatever GetNode threw
                        // for this id.
                        _logger.Error(t.Exception, $"Failed to query node \'{nodeId}\' during BackfillNodeCoversTask startup task.");
                    }
                },
                TaskContinuationOptions.None))).ConfigureAwait(false);
            }
        }
    }
}
