/*
 * Polls an update endpoint and acts on the update document that best matches this install. Start
 * runs one silent check, then registers a periodic tick. Each tick runs a notifying check unless
 * the previous one is still running, which the _refreshing flag tracks. A check gets an
 * incompatibility reason, fetches four candidate documents in parallel, and picks one.
 * TryPerformUpdate then either installs, possibly after an event and a delay, or only publishes an
 * incompatibility event.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.StartupTasks
{
    public class AppUpdaterWorker : BaseSettingsWorker, IWorker
    {
        /// <summary>
        /// Doubled braces escape the interpolation, so the result still holds a literal {0}
        /// placeholder for later formatting; it is rebuilt from _appSettings.UpdatesUrl on every
        /// read.
        /// </summary>
        private string AppUpdateSettingsUrl => $"{_appSettings.UpdatesUrl}/update/{{0}}.update";

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AppUpdater;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.AppUpdater;
        public Action<Exception> UnhandledException { get; set; }

        private readonly TickTockTimer _timer;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IEventService _eventService;
        private readonly IAppUpdateService _appUpdateService;
        private readonly ICompatibilityChecker _compatibilityChecker;
        private readonly ITokenProvider _tokenProvider;
        private readonly IPhotosService _photosService;
        /// <summary>
        /// Set in TimerTick and cleared only in the continuation of the check it started, so at
        /// most one tick-driven check is in flight from this path.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// Holds the handle returned by TickEvery; it stays null until the startup check completes,
        /// so an earlier Stop has nothing to dispose.
        /// </summary>
        private IDisposable? _unsubscribeTimer;

        public AppUpdaterWorker(
            [NotNull] HttpClient client,
            [NotNull] TickTockTimer timer,
            [NotNull] IAppInfo appInfo,
            [NotNull] IAppSettings appSettings,
            [NotNull] IEnvironment env,
            [NotNull] Serilog.ILogger logger,
            [NotNull] ILocalization localization,
            [NotNull] IEventService eventService,
            [NotNull] IAppUpdateService appUpdateService,
            [NotNull] ICompatibilityChecker compatibilityChecker,
            [NotNull] ITokenProvider tokenProvider,
            [NotNull] IPhotosService photosService) : base(client, appInfo, env, logger)
        {
            _timer = timer;
            _appSettings = appSettings;
            _localization = localization;
            _eventService = eventService;
            _appUpdateService = appUpdateService;
            _compatibilityChecker = compatibilityChecker;
            _tokenProvider = tokenProvider;
            _photosService = photosService;
            _refreshing = false;
        }

        public Task<bool> Start()
        {
            // Check for update once when app starts up, and then continue to periodically do so.
            return CheckForUpdate().ContinueWith(t =>
            {
                // This continuation runs whether the startup check succeeded or faulted, so the
                // timer is registered and Start yields true in both cases.
                _unsubscribeTimer = _timer.TickEvery(
                    () => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds),
                    tick => TimerTick(tick),
                    lastRefreshed: DateTimeOffset.Now);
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
            // A tick that arrives while a check is running is dropped, not queued. ContinueWith
            // also fires on a fault, so a failed check does not leave the flag set.
            if (_refreshing) return;
            _refreshing = true;
            Task.Run(() => CheckForUpdateAndNotify()).ContinueWith(t => _refreshing = false);
        }
        
        [JetBrains.Annotations.CanBeNull]
        public async Task<S3UpdateSettings?> GetS3UpdateSettings(Services.CloudDrive.IncompatibilityReason incompatibilityReason)
        {
            S3UpdateSettings? updateVersionSettings = null;
            S3UpdateSettings? updateOSAndVersionSettings = null;
            S3UpdateSettings? updateOSVersionAndVersionSettings = null;
            S3UpdateSettings? updateVersionandDsnSettings = null;
            // The four lookups run concurrently, and each continuation copies its result into a
            // local. If a lookup faults, reading t.Result rethrows, and the exception surfaces
            // from the await below.
            var getUpdates = Task.WhenAll(new Task<S3UpdateSettings>[]{
                GetAppVersionS3UpdateIfExists().ContinueWith(t => updateVersionSettings = t.Result),
                GetAppVersionAndOSModelS3UpdateIfExists().ContinueWith(t => updateOSAndVersionSettings = t.Result),
                GetAppVersionAndOSModelAndOSVersionS3UpdateIfExists().ContinueWith(t => updateOSVersionAndVersionSettings = t.Result),
                GetAppVersionAndDsnS3UpdateIfExists().ContinueWith(t => updateVersionandDsnSettings = t.Result)});

            await getUpdates.ConfigureAwait(false);

            // prefer app version and DSN settings if available.
            if(incompatibilityReason == Services.CloudDrive.IncompatibilityReason.OS)
            {
                return updateOSVersionAndVersionSettings;
            }

            return updateVersionandDsnSettings ?? updateOSVersionAndVersionSettings ?? updateOSAndVersionSettings ?? updateVersionSettings;
        }

        /// <summary>
        /// Each lookup builds its URL from the same template and hands the response to
        /// ProcessS3UpdateSettings, passing null as MakeHttpRequest's default value.
        /// </summary>
        public Task<S3UpdateSettings> GetAppVersionS3UpdateIfExists()
        {
            var url = GetAppVersionUrl(AppUpdateSettingsUrl);
            return MakeHttpRequest(url, ProcessS3UpdateSettings, defaultValue: null);
        }

        public Task<S3UpdateSettings> GetAppVersionAndOSModelS3UpdateIfExists()
        {
            var url = GetAppVersionAndOSModelUrl(AppUpdateSettingsUrl);
            return MakeHttpRequest(url, ProcessS3UpdateSettings, defaultValue: null);
        }

        public Task<S3UpdateSettings> GetAppVersionAndOSModelAndOSVersionS3UpdateIfExists()
        {
            var url = GetAppVersionAndOSModelAndOSVersionUrl(AppUpdateSettingsUrl);
            return MakeHttpRequest(url, ProcessS3UpdateSettings, defaultValue: null);
        }

        public Task<S3UpdateSettings> GetAppVersionAndDsnS3UpdateIfExists()
        {
            var url = GetAppVersionAndDeviceSerialNumber(AppUpdateSettingsUrl);
            return MakeHttpRequest(url, ProcessS3UpdateSettings, defaultValue: null);
        }

        public Task CheckForUpdate()
        {
            return InternalCheckForUpdate(notify: false);
        }

        public Task CheckForUpdateAndNotify()
        {
            return InternalCheckForUpdate(notify: true);
        }

        private async Task InternalCheckForUpdate(bool notify)
        {
            // The reason is fetched first because it drives both document selection and the choice
            // between the install and incompatibility paths.
            var incompatibilityReason = await _compatibilityChecker.CheckCompatibility().ConfigureAwait(continueOnCapturedContext: false);
            var settings = await GetS3UpdateSettings(incompatibilityReason).ConfigureAwait(continueOnCapturedContext: false);
            await TryPerformUpdate(settings, incompatibilityReason, notify: notify).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Returns false only when there are no settings or the customer is ineligible. It returns
        /// true when no update exists or the incompatibility path ran. Otherwise it returns the
        /// install result.
        /// </summary>
        public async Task<bool> TryPerformUpdate([JetBrains.Annotations.CanBeNull] IUpdateSettings settings, Services.CloudDrive.IncompatibilityReason incompatibilityReason, bool notify)
        {
            // If no update settings were found, or if the customer is not eligible for this update, bail out.
            if (settings == null || !_appUpdateService.IsCustomerEligibleForUpdate(settings)) return false;
            if (settings.UpdateExists)
            {
                // There's an update available for this customer, so raise the appropriate metrics.
                App.AddHealthMetricWithPivot(HealthMetrics.Updater.UpdateFound, settings.Source, 1, null, LogEventLevel.Information);

                // Only a fully compatible install proceeds to install; any other reason just
                // publishes an event for subscribers and installs nothing here.
                if (incompatibilityReason == Services.CloudDrive.IncompatibilityReason.None)
                {
                    return await PerformCompatibleUpdate(settings, notify).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    PerformIncompatibleUpdate(settings, incompatibilityReason);
                }
            }
            return true;
        }

        public async Task<bool> PerformCompatibleUpdate(IUpdateSettings settings, bool notify)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // Without notify, as on the startup check, the install starts at once with no event
            // and no wait.
            if (notify)
            {
                // For the notification to be effective, and the popup to show up, we'll have to hang around for a while.
                var timeuntilUpdate = TimeSpan.FromSeconds(settings.AutoUpdateAfterTimeInSeconds);
                // With NotifyUpdateForSync and a nonzero delay, the event is published and this
                // method returns true without installing.
                if (settings.NotifyUpdateForSync && settings.AutoUpdateAfterTimeInSeconds != 0)
                {
                    _eventService.Publish(new UpdateAvailableEvent(settings, timeuntilUpdate));
                    return true;
                }
                else if (settings.AutoUpdateAfterTimeInSeconds != 0)
                {
                    _eventService.Publish(new UpdateAvailableEvent(settings, timeuntilUpdate));
                }
                await Task.Delay(timeuntilUpdate).ConfigureAwait(false);
            }

            return await UpdateApp(settings).ConfigureAwait(false);
        }

        public void PerformIncompatibleUpdate(IUpdateSettings settings, Services.CloudDrive.IncompatibilityReason reason)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            _eventService.Publish(new IncompatibleUpdateAvailableEvent(settings, reason));
        }

        private async Task<bool> UpdateApp(IUpdateSettings settings)
        {
            // The install runs in quiet mode. On failure a dialog is awaited, and false still
            // reaches the caller.
            var success = await _appUpdateService.UpdateApp(settings, StubInstallerMode.Quiet).ConfigureAwait(false);
            if (!success)
            {
                await _appUpdateService.ShowUpdateFailedDialogAsync().ConfigureAwait(false);
            }
            return success;
        }

        [JetBrains.Annotations.CanBeNull]
        public async Task<S3UpdateSettings?> ProcessS3UpdateSettings(HttpResponseMessage response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));

            // A non-success status yields null, so that candidate drops out of the precedence
            // chain in GetS3UpdateSettings.
            if (!response.IsSuccessStatusCode) return null;

            // Missing content or an unreadable body leaves an empty JObject, so any success
            // response still produces a settings object for the region and app settings.
            JObject updateJson = new JObject();
            if (response.Content != null)
            {
                updateJson = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(continueOnCapturedContext: false) ?? updateJson;
            }

            return new S3UpdateSettings(updateJson, _localization.CustomerRegion, _appSettings);
        }
    }
}
