/*
 * Startup task that adds the Backup flag to the customer's app mode and returns a completed task.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public class EnableBackupModeTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;

        public EnableBackupModeTask([NotNull] ICustomerSettings customerSettings)
        {
            _customerSettings = customerSettings;
        }

        protected override Task InternalRun([NotNull] StartupContext args)
        {
            // The |= operator keeps every flag already set in AppMode. If Backup is already
            // present, the value is unchanged.
            _customerSettings.AppMode |= AppMode.Backup;

            return Task.FromResult(true);
        }
    }
}
