/*
 * Shows the release notes window on user-initiated startups when the network is available and the
 * stored release-notes version differs from 11.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ShowReleaseNotesWindowTask : StartupTask
    {
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IReleaseNotesWindowService _releaseNotesWindowService;
        private readonly INetworkDetector _network;

        public ShowReleaseNotesWindowTask(
            Mutable<ICustomerSettings> customerSettings,
            IReleaseNotesWindowService releaseNotesWindowService,
            INetworkDetector network)
        {
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (releaseNotesWindowService == null) throw new ArgumentNullException(nameof(releaseNotesWindowService));
            if (network == null) throw new ArgumentNullException(nameof(network));

            _customerSettings = customerSettings;
            _releaseNotesWindowService = releaseNotesWindowService;
            _network = network;
         }

        /// <summary>
        /// The network and startup-origin checks come first, so a failure in either returns false
        /// before the settings are resolved.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            if (!_network.IsAvailable)
            {
                return Task.FromResult(false);
            }

            if (!Helpers.ArgsFilter.IsUserInitiatedStartup(args))
            {
                return Task.FromResult(false);
            }

            // Settings may fail to resolve, and a null result means the window is not shown.
            var customerSettings = _customerSettings.TryInvoke();

            return Task.FromResult(customerSettings != null && 
                                   customerSettings.ReleaseNotesVersion != 11);
        }

        protected override Task InternalRun(StartupContext args)
        {
            // A failure from Show or from the metric call is written to the foreground crash log
            // and not rethrown, so the returned task still completes successfully and
            // StartupTask.Run records no failure.
            try
            {
                _releaseNotesWindowService.Show();
                App.AddHealthMetric(
                    HealthMetrics.WindowOpened.ReleaseNotes.ToString(),
                    new Dictionary<string, long>{{"Startup",1}});
            }
            catch (Exception ex)
            {
                App.WriteCrashLog(HealthMetrics.Crash.Foreground, ex);
            }
            // A Task<bool> is returned where a plain Task is expected; StartupTask.Run does not
            // read the value.
            return Task.FromResult(true);
        }
    }
}
