/*
 * Claims cloud nodes that INodeService reports as orphans, so they are routed to a
 * DoNothingOperation instead of being synced. IsMatch returns the orphan check result directly and
 * writes an error log entry every time it matches.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class DoNothingWithOrphanNodeRule : CloudRule
    {
        private readonly INodeService _nodeService;
        private readonly ILogger _logger;

        public DoNothingWithOrphanNodeRule(LateBound<DoNothingOperation> op,
                                           INodeService nodeService,
                                           ILogger logger)
            : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (logger == null) throw new ArgumentNullException(nameof(logger));

            _nodeService = nodeService;
            _logger = logger;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode,
                                                 [CanBeNull] Node lastSyncNode,
                                                 [CanBeNull] FilesSyncRecord fileSyncRecord,
                                                 SyncEvent syncEvent,
                                                 CancellationToken cancellationToken)
        {
            // A null node cannot be checked for orphan status, so it never matches and no lookup
            // or logging happens for it.
            if (cloudNode == null) return false;

            bool isOrphanNode = await _nodeService.IsOrphanNode(cloudNode).ConfigureAwait(false);
            
            // Matching logs at error level as a side effect. Every evaluation that returns true
            // writes one entry carrying the node id, even when the same node is evaluated again.
            if (isOrphanNode)
            {
                _logger.Error("Ignoring orphan node with nodeId {0} in DoNothingWithOrphanNodeRule.", cloudNode?.NodeId);
            }

            return isOrphanNode;
        }
    }
}
