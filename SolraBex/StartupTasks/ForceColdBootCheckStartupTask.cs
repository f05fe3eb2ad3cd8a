/*
 * Checks a flag stored as a property on the root node and, when it is set, forces a cold boot of
 * change tracking. InternalRun reads the property under a fixed app name and key. A value that
 * parses as true starts ForceColdBootAndRemovePropertyOnSuccess on the thread pool without
 * awaiting it, so startup carries on while it runs. The property is deleted only after
 * GetLatestChanges reports success, so a failed pass leaves the flag in place for the next launch.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ForceColdBootCheckStartupTask : StartupTask
    {
        private readonly INodeService _nodeService;
        private readonly ICloudDriveChangesService _changeService;
        private readonly ICloudDriveService _cloudDriveService;
        private const string appName = "CloudDriveDesktop";
        private const string key = "forceColdBoot";

        public ForceColdBootCheckStartupTask([NotNull] INodeService nodeService,
                                             [NotNull] ICloudDriveChangesService changeService,
                                             [NotNull] ICloudDriveService cloudDriveService)
        {
            _nodeService = nodeService;
            _changeService = changeService;
            _cloudDriveService = cloudDriveService;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            var node = await _nodeService.GetRootNode().ConfigureAwait(false);
            // A root node without an id gives nothing to look the flag up on, so the check is
            // skipped.
            if (node.NodeId == null)
            {
                return;
            }

            var response = await _cloudDriveService.GetPropertyFromNode(node.NodeId, appName, key).ConfigureAwait(false);

            if (CheckForceColdBoot(response.Data))
            {
                var tmpDontCareAboutResult = Task.Run(ForceColdBootAndRemovePropertyOnSuccess);
            }
        }

        private bool CheckForceColdBoot(PropertyResponse property)
        {
            // Empty, missing or unparsable values count as false; only text that bool.TryParse
            // reads as true, such as "True" or "true", returns true.
            return !string.IsNullOrEmpty(property?.value) && bool.TryParse(property.value, out var result) && result;
        }

        private async Task ForceColdBootAndRemovePropertyOnSuccess()
        {
            _changeService.ForceColdBoot();
            var latestChangesResult = await _changeService.GetLatestChanges().ConfigureAwait(false);

            if (latestChangesResult)
            {
                //remove property if success
                var rootNode = await _nodeService.GetRootNode().ConfigureAwait(false);
                await _cloudDriveService.DeletePropertyFromNode(rootNode.NodeId, appName, key).ConfigureAwait(false);
            }
        }
    }
}
