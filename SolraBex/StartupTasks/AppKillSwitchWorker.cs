/*
 * Polls a kill-switch server and, when a kill file exists for all installs, this app version or
 * this device, shows its warning, may open a link, then quits the app. Start runs one check, then
 * registers a recurring timer whose interval comes from settings. Each tick starts a check on the
 * thread pool unless a check is still running. A check sends three requests in parallel through
 * the base class and passes each response to ProcessKillSettings, where any non-success status
 * means no kill.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Serilog;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.StartupTasks
{
    public class AppKillSwitchWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IDialogService _dialog;
        private readonly IAppSettings _appSettings;
        private readonly IAppShutdown _appShutdown;
        private readonly ILocalization _localization;
        private readonly IBrowserLauncher _browser;
        
        /// <summary>
        /// Set while a timer-started check runs so ticks never stack checks; the first check, run
        /// from Start, does not use it.
        /// </summary>
        private bool _refreshing;
        private IDisposable _unsubscribeTimer;

        public AppKillSwitchWorker(
            [NotNull][NullGuard.AssertNotNull] HttpClient client,
            [NotNull][NullGuard.AssertNotNull] TickTockTimer timer,
            [NotNull][NullGuard.AssertNotNull] IAppInfo appInfo,
            [NotNull][NullGuard.AssertNotNull] IAppSettings appSettings,
            [NotNull][NullGuard.AssertNotNull] IAppShutdown appShutdown,
            [NotNull][NullGuard.AssertNotNull] IEnvironment env, 
            [NotNull][NullGuard.AssertNotNull] ILocalization localization,
            [NotNull][NullGuard.AssertNotNull] IDialogService dialog,
            [NotNull][NullGuard.AssertNotNull] IBrowserLauncher browser,
            [NotNull][NullGuard.AssertNotNull] ILogger logger)
            : base(client, appInfo, env, logger)
        {
            _timer = timer;
            _appShutdown = appShutdown;
            _localization = localization;
            _appSettings = appSettings;
            _dialog = dialog;
            _browser = browser;
            _refreshing = false;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AppKillSwitch;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.AppKillSwitch;
        
        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // ContinueWith runs whether the first check completed or faulted, so the timer is
            // registered and Start returns true either way.
            return RefreshFromCloud().ContinueWith(t =>
            {
                // The interval is given as a delegate over SettingsRefreshTimeInSeconds rather
                // than as a fixed TimeSpan.
                _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds),
                    TimerTick, null, DateTimeOffset.Now);
                return true;
            });
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }
        
        private void TimerTick(DateTimeOffset tick)
        {
            if (_refreshing)
            {
                return;
            }

            // We want to not block the timer thread here, so {Task.Run()} off
            // any existing awaited task and deal with the results when done.
            //
            _refreshing = true;
            // The continuation clears the flag whether the check completed or faulted; the fault
            // itself is not inspected.
            Task.Run(RefreshFromCloud)
                .ContinueWith(t => _refreshing = false);
        }
        
        private Task RefreshFromCloud()
        {
            // Although the file downloads happen sequentially, they are normally so small that
            // the operation will appear instant - and the chrome of the message box will
            // appear to pop up with all info at the same time
            //
            return Task.WhenAll(
                CheckKillAll(),
                CheckKillThisVersion(),
                CheckKillThisDeviceOnly()
            );
        }

        /// <summary>
        /// Builds a new instance on every access and is passed as the fallback to
        /// GetRegionalKillMessageSettings.
        /// </summary>
        public static KillMessageSettings DefaultKillSettings => new KillMessageSettings
        {
            Message = Strings.clouddrive_desktop_kill_message,
            Information = Strings.clouddrive_desktop_kill_info
        };
        
        public virtual async Task<bool> ProcessKillSettings([NotNull][NullGuard.AssertNotNull]HttpResponseMessage response)
        {
            // A failure status such as a missing kill file means there is nothing to do; true is
            // returned on both paths.
            if (!response.IsSuccessStatusCode)
                return true;

            // Starts from an empty object in case the response carries no content.
            var jsonContent = new JObject();
            if (response.Content != null)
            {
                jsonContent = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
            }
            
            var killSettings = new KillSettings(jsonContent, _localization.CustomerRegion);
            var killMessage = killSettings.GetRegionalKillMessageSettings(DefaultKillSettings);

            var taskMessageShown = _dialog.ShowWarning(killMessage.Message, killMessage.Information);
            
            // Wait for the message to be shown (which will redirect to the web site by default), or
            // with timeout
            Task.WaitAny(taskMessageShown, Task.Delay(TimeSpan.FromSeconds(_appSettings.KillMessageShowTimeInSeconds)));

            // The link opens only if the dialog finished within the timeout and returned true.
            // Reading Result does not block here because IsCompleted is checked first.
            if (!string.IsNullOrEmpty(killMessage.Link) && taskMessageShown.IsCompleted && taskMessageShown.Result)
            {
                StartLink(killMessage.Link);
            }

            KillApp();
            
            return true;
        }

        private void StartLink(string link)
        {
            _browser.LaunchUrl(link);
        }

        private void KillApp()
        {
            _appShutdown.Quit();
        }
        
        public Task CheckKillAll()
        {
            // The same URL is used for every install and version.
            var appVersionUrl = $"{_appSettings.KillSwitchUrl}/kill/all.kill";
            return MakeHttpRequest(appVersionUrl, ProcessKillSettings);
        }

        public Task CheckKillThisVersion()
        {
            // The doubled braces leave a literal {0} in the template passed to GetAppVersionUrl.
            var appVersionUrl = GetAppVersionUrl($"{_appSettings.KillSwitchUrl}/kill/{{0}}.kill");
            return MakeHttpRequest(appVersionUrl, ProcessKillSettings);
        }

        public Task CheckKillThisDeviceOnly()
        {
            // The same template with a literal {0}, given to the helper that adds the version and
            // device serial number.
            var appVersionUrl = GetAppVersionAndDeviceSerialNumber($"{_appSettings.KillSwitchUrl}/kill/{{0}}.kill");
            return MakeHttpRequest(appVersionUrl, ProcessKillSettings);
        }
    }
}
