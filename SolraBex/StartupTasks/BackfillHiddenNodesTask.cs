/*
 * Backfills hidden nodes into the local database once. It queries the cloud drive for available
 * nodes whose hidden setting is true and saves any it receives. It then sets a customer setting
 * flag. InternalShouldRun reads that same flag, so the task keeps being offered on later startups
 * until a run gets as far as setting it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public sealed class BackfillHiddenNodesTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;

        public BackfillHiddenNodesTask([NotNull] ICustomerSettings customerSettings,
                                       [NotNull] ICloudDriveService cloudDriveService,
                                       [NotNull] ICloudDriveDatabase cloudDriveDatabase)
        {
            _customerSettings = customerSettings;
            _cloudDriveService = cloudDriveService;
            _cloudDriveDatabase = cloudDriveDatabase;
        }

        protected override Task<bool> InternalShouldRun([NotNull] StartupContext args)
        {
            // Runs only while the flag is false, so this returns true on a first start and false
            // once a run has completed.
            return Task.FromResult(_customerSettings.HasBackfilledHiddenNodes == false);
        }

        protected override async Task InternalRun([NotNull] StartupContext args)
        {
            var response = await _cloudDriveService.ListNodes("status:AVAILABLE AND settings.hidden:true", null).ConfigureAwait(false);

            // A missing response body or data list counts as no nodes. In that case the save is
            // skipped but the flag below is still set.
            var nodes = response.Data?.Data ?? Enumerable.Empty<CloudDrive.Services.CloudDrive.Model.Node>();

            if (nodes.Any())
            {
                _cloudDriveDatabase.SaveNode(nodes.ToList());
            }

            // This line is reached only if the query and save did not throw. An exception leaves
            // the flag false, so InternalShouldRun returns true again on the next startup.
            _customerSettings.HasBackfilledHiddenNodes = true;
        }
    }
}
