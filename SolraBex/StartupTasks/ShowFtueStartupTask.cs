/*
 * Shows the first-time-use dialog while the stored version is below 1, and records version 1 after
 * the dialog finishes so later startups skip it.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.FtueWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ShowFtueStartupTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IFtueWindowService _ftueWindowService;

        public ShowFtueStartupTask(
            ICustomerSettings customerSettings,
            IFtueWindowService ftueWindowService)
        {
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (ftueWindowService == null) throw new ArgumentNullException(nameof(ftueWindowService));

            _customerSettings = customerSettings;
            _ftueWindowService = ftueWindowService;
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            // Any version below 1, including 0 or a negative value, triggers the dialog.
            return Task.FromResult(_customerSettings.FtueVersion < 1);
        }

        protected override async Task InternalRun(StartupContext args)
        {
            await _ftueWindowService.ShowDialog(FtueWindowSource.FirstTimeOpened).ConfigureAwait(false);
            // Written only after the awaited dialog completes, so if ShowDialog faults the version
            // stays below 1 and the dialog is offered again at the next startup.
            _customerSettings.FtueVersion = 1;
        }
    }
}
